/*
 * Head tracking property with no command, set or get ids. Client and Service each pass
 * HIDV3HeadTrackProp's base the subscribe, unsubscribe and notify ids 0x4031, 0x4032 and 0x4030,
 * in that order.
 */
namespace QECommon
{
    public class HIDV3HeadTrackingDataProp : HIDV3HeadTrackProp<HIDV3HeadTrackingDataProp>
    {
        protected const ushort NotifyMsgID = 0x4030;
        protected const ushort SubscribeMsgID = 0x4031;
        protected const ushort UnsubscribeMsgID = 0x4032;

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
