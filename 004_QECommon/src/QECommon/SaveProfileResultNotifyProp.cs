/*
 * SaveProfileResultNotifyProp is typed on PROFILE_SYNC_RESULT and defines five consecutive ids,
 * 0x525C to 0x5260, with no Set id. Client and Service both pass them to their bases.
 */
namespace QECommon
{
    public class SaveProfileResultNotifyProp : ClientBufferRPropManaged<PROFILE_SYNC_RESULT, SaveProfileResultNotifyProp>
    {
        protected const ushort GetMsgID = 0x525C;
        protected const ushort NotifyMsgID = 0x525D;
        protected const ushort GetRespMsgID = 0x525E;
        protected const ushort SubscribeMsgID = 0x525F;
        protected const ushort UnsubscribeMsgID = 0x5260;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments run Get, GetResp, Subscribe, Unsubscribe, Notify, not the declaration
            /// order. Service keeps the same order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
