
/*
 * Declares only a Service, which passes 25 and 1, for a HIDV3_STATUS_LEVEL value.
 */
namespace QECommon
{
    public class HIDV3AAProp : HIDV3DevInfoLocalRWNUnmanaged<HIDV3_STATUS_LEVEL, HIDV3AAProp>
    {  
        public class Service : BaseService
        {
            public Service() : base(25, 1) { }
        }
    }
}
