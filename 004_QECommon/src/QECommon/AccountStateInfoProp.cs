/*
 * Gives the ACCOUNT_STATE_INFO buffer property five consecutive message IDs, 0x6001 to 0x6005,
 * with no set message, and builds its Client and Service from the same set.
 */
namespace QECommon
{
    public class AccountStateInfoProp : ClientBufferRPropManaged<ACCOUNT_STATE_INFO, AccountStateInfoProp>
    {
        protected const ushort GetMsgID = 0x6001;
        protected const ushort NotifyMsgID = 0x6002;
        protected const ushort GetRespMsgID = 0x6003;
        protected const ushort SubscribeMsgID = 0x6004;
        protected const ushort UnsubscribeMsgID = 0x6005;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments run Get, GetResp, Subscribe, Unsubscribe, Notify, which differs from the
            /// declaration order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
