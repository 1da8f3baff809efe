
/*
 * Binds a byte to five IDs, 12658 to 12662, with no set ID, and only the Service appends 3073.
 */
namespace QECommon
{
    public class HIDV3MicSignalStrengthProp : HIDV3DevInfoRNUnmanaged<byte,HIDV3MicSignalStrengthProp>
    {
        protected const ushort GetMsgID = 12658;
        protected const ushort NotifyMsgID = 12659;
        protected const ushort GetRespMsgID = 12660;
        protected const ushort SubscribeMsgID = 12661;
        protected const ushort UnsubscribeMsgID = 12662;
        /// <summary>
        /// Notify (12659) is passed last although it is numbered second, and the Service keeps the
        /// same order.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3073) { }
        }
    }
}
