/*
 * Binds VUMETER_STATE to HIDV1OperatorLocalRWUnmanaged; unlike the RWN properties, its Service
 * gives the base only two byte codes.
 */
namespace QECommon
{
    public class HIDV1VUMeterStateProp : HIDV1OperatorLocalRWUnmanaged<VUMETER_STATE, HIDV1VUMeterStateProp>
    {
        public class Service : HIDV1OperatorLocalRWUnmanaged<VUMETER_STATE, HIDV1VUMeterStateProp>.BaseService
        {
            public Service() : base(0xC0, 0xC1) { }
        }
    }
}
