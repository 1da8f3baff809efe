
/*
 * Binds a byte to six consecutive IDs, 12680 to 12685; Client and Service pass the same ordered
 * IDs, and the Service appends 3077.
 */
namespace QECommon
{
    public class HIDV3MicEffectProp: HIDV3DevInfoRWNUnmanaged<byte, HIDV3MicEffectProp>
    {
        protected const ushort GetMsgID = 12680;
        protected const ushort SetMsgID = 12681;
        protected const ushort NotifyMsgID = 12682;
        protected const ushort GetRespMsgID = 12683;
        protected const ushort SubscribeMsgID = 12684;
        protected const ushort UnsubscribeMsgID = 12685;
       
        /// <summary>
        /// The order is Set, Get, GetResp, Subscribe, Unsubscribe, Notify rather than numeric, and
        /// the Service below must follow the same order.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3077) { }
        }        
    }
}
