
/*
 * Carries HIDV3_FEATURE_RAW_DATA, as HIDV3DesignEQRawDataProp does, over five IDs, 12643 to 12647,
 * with no set ID; only the Service appends 57.
 */
namespace QECommon
{
    public class HIDV3HostNamePairedToBTTDeviceProp : HIDV3DevInfoRNManaged<HIDV3_FEATURE_RAW_DATA, HIDV3HostNamePairedToBTTDeviceProp>
    {
        protected const ushort GetMsgID = 12643;
        protected const ushort NotifyMsgID = 12644;
        protected const ushort GetRespMsgID = 12645;
        protected const ushort SubscribeMsgID = 12646;
        protected const ushort UnsubscribeMsgID = 12647;
        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        /// <summary>
        /// The five IDs go in the Client's order, Get, GetResp, Subscribe, Unsubscribe, Notify,
        /// followed by 57.
        /// </summary>
        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 57) { }
        }
    }
}
