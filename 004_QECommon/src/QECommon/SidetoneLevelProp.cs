/*
 * SidetoneLevelProp is typed on SIDETONE_LEVEL with the unmanaged, non-profile buffer base. It
 * defines six consecutive ids, 0x5020 to 0x5025, which Client and Service both pass on.
 */
namespace QECommon
{
    public class SidetoneLevelProp : ClientBufferPropUnmanaged<SIDETONE_LEVEL, SidetoneLevelProp>
    {
        protected const ushort GetMsgID = 0x5020;
        protected const ushort SetMsgID = 0x5021;
        protected const ushort NotifyMsgID = 0x5022;
        protected const ushort GetRespMsgID = 0x5023;
        protected const ushort SubscribeMsgID = 0x5024;
        protected const ushort UnsubscribeMsgID = 0x5025;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments run Set, Get, GetResp, Subscribe, Unsubscribe, Notify, not the declaration
            /// order. Service uses the same order.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
