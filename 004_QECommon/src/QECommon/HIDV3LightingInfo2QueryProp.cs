
/*
 * Declares only a Service, which passes 3331, for a byte, with no Client and no message IDs.
 */
namespace QECommon
{
    public class HIDV3LightingInfo2QueryProp : HIDV3DevInfoLocalWUnmanaged<byte, HIDV3LightingInfo2QueryProp>
    {
        public class Service : BaseService
        {
            public Service() : base(3331) { }
        }
    }
}
