/*
 * Binds DEVICE_COLOR_ID to six message IDs; Client and Service pass them in the same order, set
 * first and notify last.
 */
namespace QECommon
{
    public class DeviceColorIDProp : HIDV1OperatorRWUnmanaged<DEVICE_COLOR_ID, DeviceColorIDProp>
    {
        protected const ushort GetMsgID = 0x2072;
        protected const ushort SetMsgID = 0x2073;
        protected const ushort NotifyMsgID = 0x2074;
        protected const ushort GetRespMsgID = 0x2075;
        protected const ushort SubscribeMsgID = 0x2076;
        protected const ushort UnsubscribeMsgID = 0x2077;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            /// <summary>
            /// Only the service side passes the two further values 0xCF and 0xD0 to its base.
            /// </summary>
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 0xCF, 0xD0) { }
        }
    }
}
