
/*
 * Binds a HIDV3_CONNECTION_STATUS value to five IDs, 12638 to 12642, with no set ID; the Service
 * repeats the Client's arguments and appends 53.
 */
namespace QECommon
{
    public class HIDV3HeadphoneAndDongleConnectionStatusProp : HIDV3DevInfoRNUnmanaged<HIDV3_CONNECTION_STATUS, HIDV3HeadphoneAndDongleConnectionStatusProp>
    {
        protected const ushort GetMsgID = 12638;
        protected const ushort NotifyMsgID = 12639;
        protected const ushort GetRespMsgID = 12640;
        protected const ushort SubscribeMsgID = 12641;
        protected const ushort UnsubscribeMsgID = 12642;
        /// <summary>
        /// Notify is numbered second (12639) but is the last constructor argument, and the Service
        /// keeps that same order.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 53) { }
        }
    }
}
