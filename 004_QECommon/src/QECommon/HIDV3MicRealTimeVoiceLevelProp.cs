
/*
 * Binds a byte to five IDs, 12663 to 12667, with no set ID; the Service passes the Client's IDs
 * and then 3074.
 */
namespace QECommon
{
    public class HIDV3MicRealTimeVoiceLevelProp : HIDV3DevInfoRNUnmanaged<byte, HIDV3MicRealTimeVoiceLevelProp>
    {
        /// <summary>
        /// Each constant is one above the last, continuing from HIDV3MicSignalStrengthProp's 12662.
        /// </summary>
        protected const ushort GetMsgID = 12663;
        protected const ushort NotifyMsgID = 12664;
        protected const ushort GetRespMsgID = 12665;
        protected const ushort SubscribeMsgID = 12666;
        protected const ushort UnsubscribeMsgID = 12667;     
        /// <summary>
        /// The order is Get, GetResp, Subscribe, Unsubscribe, then Notify, even though Notify is
        /// numbered second (12664).
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        public class Service: BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3074) { }
        }
    }
}
