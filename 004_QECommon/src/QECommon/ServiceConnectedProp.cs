/*
 * ServiceConnectedProp is typed on byte and defines five consecutive ids, 0x709B to 0x709F, with
 * no Set id. Client and Service hand them to their bases.
 */
namespace QECommon
{
    public class ServiceConnectedProp : ClientBufferRPropUnmanaged<byte, ServiceConnectedProp>
    {
        protected const ushort GetMsgID = 0x709B;
        protected const ushort NotifyMsgID = 0x709C;
        protected const ushort GetRespMsgID = 0x709D;
        protected const ushort SubscribeMsgID = 0x709E;
        protected const ushort UnsubscribeMsgID = 0x709F;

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
