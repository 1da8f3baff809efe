
/*
 * Binds a HIDV3_AUTO_POWER_OFF value to six consecutive IDs, 12608 to 12613, covering set, get,
 * get-response, subscribe, unsubscribe and notify; the Service repeats the Client's arguments and
 * adds 18.
 */
namespace QECommon
{
    public class HIDV3AutoPowerOffProp : HIDV3DevInfoRWNUnmanaged<HIDV3_AUTO_POWER_OFF, HIDV3AutoPowerOffProp>
    {
        protected const ushort GetMsgID = 12608;
        protected const ushort SetMsgID = 12609;
        protected const ushort NotifyMsgID = 12610;
        protected const ushort GetRespMsgID = 12611;
        protected const ushort SubscribeMsgID = 12612;
        protected const ushort UnsubscribeMsgID = 12613;
        /// <summary>
        /// Set comes first and Notify last here, while the constants are numbered Get, Set, Notify,
        /// GetResp, Subscribe, Unsubscribe.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 18) { }
        }
    }
}
