namespace QECommon
{
    public class HostApplicationNotificationProp : HIDV1OperatorOUnmanaged<HOST_APPLICATION_NOTIFICATION, HostApplicationNotificationProp>
    {
        protected const ushort SetMsgID = 0x2020;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, 0xD2) { }
        }
    }
}
