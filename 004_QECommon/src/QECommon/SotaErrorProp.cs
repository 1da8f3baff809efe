/*
 * SotaErrorProp is typed on SOTAError and defines five consecutive ids, 0x6810 to 0x6814, with no
 * Set id. Client and Service both pass them on.
 */
namespace QECommon
{
    public class SotaErrorProp : ClientBufferRPropManaged<SOTAError, SotaErrorProp>
    {
        protected const ushort GetMsgID = 0x6810;
        protected const ushort NotifyMsgID = 0x6811;
        protected const ushort GetRespMsgID = 0x6812;
        protected const ushort SubscribeMsgID = 0x6813;
        protected const ushort UnsubscribeMsgID = 0x6814;

        public class Client : BaseClient
        {
            /// <summary>
            /// Argument order is Get, GetResp, Subscribe, Unsubscribe, Notify. Service passes the
            /// identical sequence.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
