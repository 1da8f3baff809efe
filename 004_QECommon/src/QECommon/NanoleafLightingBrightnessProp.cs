/*
 * Binds a byte value to the six consecutive message IDs 0x5032 to 0x5037, and Client and Service
 * pass identical IDs to their bases.
 */
namespace QECommon
{
    public class NanoleafLightingBrightnessProp : ClientBufferPropUnmanaged<byte, NanoleafLightingBrightnessProp>
    {
        protected const ushort GetMsgID = 0x5032;
        protected const ushort SetMsgID = 0x5033;
        protected const ushort NotifyMsgID = 0x5034;
        protected const ushort GetRespMsgID = 0x5035;
        protected const ushort SubscribeMsgID = 0x5036;
        protected const ushort UnsubscribeMsgID = 0x5037;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments go in the order Set, Get, GetResp, Subscribe, Unsubscribe, Notify, which
            /// differs from the declaration order; keep it when editing.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
