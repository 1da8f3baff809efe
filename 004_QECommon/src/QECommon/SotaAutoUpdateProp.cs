/*
 * SotaAutoUpdateProp is typed on bool with a profile buffer base. It defines six consecutive ids,
 * 0x681C to 0x6821, which Client and Service both hand to their bases.
 */
namespace QECommon
{
    public class SotaAutoUpdateProp : ClientBufferProfilePropUnmanaged<bool, SotaAutoUpdateProp>
    {
        protected const ushort GetMsgID = 0x681C;
        protected const ushort SetMsgID = 0x681D;
        protected const ushort NotifyMsgID = 0x681E;
        protected const ushort GetRespMsgID = 0x681F;
        protected const ushort SubscribeMsgID = 0x6820;
        protected const ushort UnsubscribeMsgID = 0x6821;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments run Set, Get, GetResp, Subscribe, Unsubscribe, Notify, not the declaration
            /// order. Service passes the same order.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
