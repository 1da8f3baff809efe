
/*
 * Binds a HIDV3_STATUS_LEVEL value to six consecutive IDs, 12614 to 12619; Client and Service pass
 * them identically, and only the Service appends 20.
 */
namespace QECommon
{
    public class HIDV3GameChatBalanceProp : HIDV3DevInfoRWNUnmanaged<HIDV3_STATUS_LEVEL, HIDV3GameChatBalanceProp>
    {
        protected const ushort GetMsgID = 12614;
        protected const ushort SetMsgID = 12615;
        protected const ushort NotifyMsgID = 12616;
        protected const ushort GetRespMsgID = 12617;
        protected const ushort SubscribeMsgID = 12618;
        protected const ushort UnsubscribeMsgID = 12619;
        /// <summary>
        /// The argument order Set, Get, GetResp, Subscribe, Unsubscribe, Notify differs from the
        /// constants' numeric order.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 20) { }
        }
    }
}
