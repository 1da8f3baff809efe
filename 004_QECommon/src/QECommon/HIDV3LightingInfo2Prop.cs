
/*
 * Declares only a Service, which passes 3332, for a HIDV3_LIGHTING_INFO_V2 value, and defines no
 * message IDs.
 */
namespace QECommon
{
    public class HIDV3LightingInfo2Prop : HIDV3DevInfoLocalWNUnmanaged<HIDV3_LIGHTING_INFO_V2, HIDV3LightingInfo2Prop>
    {
        public class Service : BaseService
        {
            public Service() : base(3332) { }
        }
    }
}
