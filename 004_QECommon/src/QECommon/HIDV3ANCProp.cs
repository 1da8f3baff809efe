
/*
 * Same shape as HIDV3AAProp, except that the Service passes 24 where that one passes 25.
 */
namespace QECommon
{
    public class HIDV3ANCProp : HIDV3DevInfoLocalRWNUnmanaged<HIDV3_STATUS_LEVEL, HIDV3ANCProp>
    {
        public class Service : BaseService
        {
            public Service() : base(24, 1) { }
        }
    }
}
