
/*
 * Declares only a Service, which passes 2820, for an OTA_UPGRADE_COMPONENTS_TYPE value, with no
 * Client.
 */
namespace QECommon
{
    public class HIDV3OTAUpgradeComponentsProp : HIDV3DevInfoLocalWNUnmanaged<OTA_UPGRADE_COMPONENTS_TYPE, HIDV3OTAUpgradeComponentsProp>
    {
        public class Service : BaseService
        {
            public Service() : base(2820) { }
        }
    }
}
