/*
 * Binds a byte value to the six consecutive message IDs 0x502C to 0x5031, and Client and Service
 * pass identical IDs to their bases.
 */
namespace QECommon
{
    public class NanoleafLightingStateProp : ClientBufferPropUnmanaged<byte, NanoleafLightingStateProp>
    {
        protected const ushort GetMsgID = 0x502C;
        protected const ushort SetMsgID = 0x502D;
        protected const ushort NotifyMsgID = 0x502E;
        protected const ushort GetRespMsgID = 0x502F;
        protected const ushort SubscribeMsgID = 0x5030;
        protected const ushort UnsubscribeMsgID = 0x5031;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments go in the order Set, Get, GetResp, Subscribe, Unsubscribe, Notify, which
            /// differs from the declaration order; keep it.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
