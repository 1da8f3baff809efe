
/*
 * Carries HIDV3_FEATURE_RAW_DATA through HIDV3DevInfoRNManaged using IDs 12710 to 12714; there is
 * no set ID, and only the Service adds 3710.
 */
namespace QECommon
{
    public class HIDV3DesignEQRawDataProp : HIDV3DevInfoRNManaged<HIDV3_FEATURE_RAW_DATA, HIDV3DesignEQRawDataProp>
    {
        protected const ushort GetMsgID = 12710;
        protected const ushort NotifyMsgID = 12711;
        protected const ushort GetRespMsgID = 12712;
        protected const ushort SubscribeMsgID = 12713;
        protected const ushort UnsubscribeMsgID = 12714;
        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        /// <summary>
        /// Its first five arguments repeat the Client's in the same order, and 3710 is the only
        /// extra value.
        /// </summary>
        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3710) { }
        }
    }
}
