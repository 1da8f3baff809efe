/*
 * SOTAVersionProp is typed on SOTAVersion and defines five consecutive ids, 0x6815 to 0x6819, with
 * no Set id. Client and Service both hand them to their bases.
 */
namespace QECommon
{
    public class SOTAVersionProp : ClientBufferRPropManaged<SOTAVersion, SOTAVersionProp>
    {
        protected const ushort GetMsgID = 0x6815;
        protected const ushort NotifyMsgID = 0x6816;
        protected const ushort GetRespMsgID = 0x6817;
        protected const ushort SubscribeMsgID = 0x6818;
        protected const ushort UnsubscribeMsgID = 0x6819;

        public class Client : BaseClient
        {
            /// <summary>
            /// Argument order is Get, GetResp, Subscribe, Unsubscribe, Notify, which differs from
            /// the declaration order. Service passes the same sequence.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
