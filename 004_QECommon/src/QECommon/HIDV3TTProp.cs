
/*
 * Like HIDV3AAProp, except that its Service passes 26 and 1.
 */
namespace QECommon
{
    public class HIDV3TTProp: HIDV3DevInfoLocalRWNUnmanaged<HIDV3_STATUS_LEVEL, HIDV3TTProp>
    {
        public class Service : BaseService
        {
            public Service() : base(26, 1) { }
        }
    }
}
