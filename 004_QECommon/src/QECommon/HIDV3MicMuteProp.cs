
/*
 * Binds a HIDV3_STATE value to six consecutive IDs, 12668 to 12673, which Client and Service pass
 * in the same order; the Service appends 3075.
 */
namespace QECommon
{
    public class HIDV3MicMuteProp : HIDV3DevInfoRWNUnmanaged<HIDV3_STATE, HIDV3MicMuteProp>
    {
        protected const ushort GetMsgID = 12668;
        protected const ushort SetMsgID = 12669;
        protected const ushort NotifyMsgID = 12670;
        protected const ushort GetRespMsgID = 12671;
        protected const ushort SubscribeMsgID = 12672;
        protected const ushort UnsubscribeMsgID = 12673;
        /// <summary>
        /// The argument order is Set, Get, GetResp, Subscribe, Unsubscribe, Notify, not the numeric
        /// order.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3075) { }
        }
    }
}
