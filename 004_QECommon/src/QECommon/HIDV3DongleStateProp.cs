
/*
 * Declares only a Service, which passes 1 and 63, for a HIDV3_DONGLE_STATE value.
 */
namespace QECommon;

public class HIDV3DongleStateProp : HIDV3DevInfoLocalRNUnmanaged<HIDV3_DONGLE_STATE, HIDV3DongleStateProp>
{
    public class Service : BaseService
    {
        public Service() : base(1, 63) { }
    }
}
