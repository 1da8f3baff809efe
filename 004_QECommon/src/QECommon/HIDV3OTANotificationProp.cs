
/*
 * Declares only a Service, which passes 260, for an OTA_NOTIFICATION_INFO value, with no Client
 * and no message IDs.
 */
namespace QECommon
{
    public class HIDV3OTANotificationProp : HIDV3InputLocalListenedUnmanaged<OTA_NOTIFICATION_INFO, HIDV3OTANotificationProp>
    {
        public class Service : BaseService
        {
            public Service() : base(260) { }
        }
    }
}
