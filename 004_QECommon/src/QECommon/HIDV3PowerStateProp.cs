
/*
 * Declares only a Service, which passes 1 and 69, for a HIDV3_POWER_STATE value.
 */
namespace QECommon;

public class HIDV3PowerStateProp : HIDV3DevInfoLocalRNUnmanaged<HIDV3_POWER_STATE, HIDV3PowerStateProp>
{
    public class Service : BaseService
    {
        public Service() : base(1, 69) { }
    }
}
