
/*
 * Binds a HIDV3_STATE value to five IDs, 12653 to 12657, with no set ID, and only the Service
 * appends 3072.
 */
namespace QECommon
{
    public class HIDV3MicAvailabilityProp : HIDV3DevInfoRNUnmanaged<HIDV3_STATE, HIDV3MicAvailabilityProp>
    {
        protected const ushort GetMsgID = 12653;
        protected const ushort NotifyMsgID = 12654;
        protected const ushort GetRespMsgID = 12655;
        protected const ushort SubscribeMsgID = 12656;
        protected const ushort UnsubscribeMsgID = 12657;
        /// <summary>
        /// Notify, numbered 12654, goes last, and the Service repeats this exact order before its
        /// extra value.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3072) { }
        }
    }
}
