/*
 * SotaAvailableProp is typed on bool and defines five consecutive ids, 0x680B to 0x680F, with no
 * Set id. Client and Service both pass them on.
 */
namespace QECommon
{
    public class SotaAvailableProp : ClientBufferRPropUnmanaged<bool, SotaAvailableProp>
    {
        protected const ushort GetMsgID = 0x680B;
        protected const ushort NotifyMsgID = 0x680C;
        protected const ushort GetRespMsgID = 0x680D;
        protected const ushort SubscribeMsgID = 0x680E;
        protected const ushort UnsubscribeMsgID = 0x680F;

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
