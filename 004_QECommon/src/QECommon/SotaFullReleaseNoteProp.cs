/*
 * SotaFullReleaseNoteProp is typed on bool and defines five consecutive ids, 0x6823 to 0x6827,
 * with no Set id. Client and Service both hand them to their bases.
 */
namespace QECommon
{
    public class SotaFullReleaseNoteProp : ClientBufferRPropUnmanaged<bool, SotaFullReleaseNoteProp>
    {
        protected const ushort GetMsgID = 0x6823;
        protected const ushort NotifyMsgID = 0x6824;
        protected const ushort GetRespMsgID = 0x6825;
        protected const ushort SubscribeMsgID = 0x6826;
        protected const ushort UnsubscribeMsgID = 0x6827;

        public class Client : BaseClient
        {
            /// <summary>
            /// Argument order is Get, GetResp, Subscribe, Unsubscribe, Notify, not the declaration
            /// order. Service matches it.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
