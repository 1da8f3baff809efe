

/*
 * Declares only a Service, which passes 1 and 2817, for a byte value, with no Client.
 */
namespace QECommon
{
    public class HIDV3OTAContinuousPacketsMaxCountLoaclProp : HIDV3DevInfoLocalRNUnmanaged<byte, HIDV3OTAContinuousPacketsMaxCountLoaclProp>
    {
        public class Service : BaseService
        {
            public Service() : base(1, 2817) { }
        }
    }
}
