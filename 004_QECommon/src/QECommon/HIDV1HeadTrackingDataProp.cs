/*
 * Head tracking prop with no get IDs, only subscribe 0x402E, unsubscribe 0x402F and notify 0x402D,
 * which both ends pass in that order.
 */
namespace QECommon
{
    public class HIDV1HeadTrackingDataProp : HIDV1HeadTrackProp<HIDV1HeadTrackingDataProp>
    {
        protected const ushort NotifyMsgID = 0x402D;
        protected const ushort SubscribeMsgID = 0x402E;
        protected const ushort UnsubscribeMsgID = 0x402F;

        public class Client : BaseClient
        {
            public Client() : base(SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
