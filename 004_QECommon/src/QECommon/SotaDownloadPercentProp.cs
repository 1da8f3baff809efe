/*
 * SotaDownloadPercentProp is typed on int and defines five consecutive ids, 0x6806 to 0x680A, with
 * no Set id. Client and Service both hand them to their bases.
 */
namespace QECommon
{
    public class SotaDownloadPercentProp : ClientBufferRPropUnmanaged<int, SotaDownloadPercentProp>
    {
        protected const ushort GetMsgID = 0x6806;
        protected const ushort NotifyMsgID = 0x6807;
        protected const ushort GetRespMsgID = 0x6808;
        protected const ushort SubscribeMsgID = 0x6809;
        protected const ushort UnsubscribeMsgID = 0x680A;

        public class Client : BaseClient
        {
            /// <summary>
            /// Argument order is Get, GetResp, Subscribe, Unsubscribe, Notify, which differs from
            /// the declaration order. Service matches it.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
