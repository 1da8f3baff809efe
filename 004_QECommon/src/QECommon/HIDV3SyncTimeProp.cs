
/*
 * Declares only a Service, which passes 49, for a HIDV3_SYNC_TIME value.
 */
namespace QECommon;

public class HIDV3SyncTimeProp : HIDV3DevInfoLocalWNUnmanaged<HIDV3_SYNC_TIME, HIDV3SyncTimeProp>
{
    public class Service : BaseService
    {
        public Service() : base(49) { }
    }
}
