/*
 * Service-only prop for FIND_MY_DEVICE, passing the codes 0xCC, 0xCD and 0x23 to its base service.
 */
namespace QECommon
{
    public class HIDV1FindMyDeviceProp : HIDV1OperatorLocalRWNUnmanaged<FIND_MY_DEVICE, HIDV1FindMyDeviceProp>
    {
        public class Service : HIDV1OperatorLocalRWNUnmanaged<FIND_MY_DEVICE, HIDV1FindMyDeviceProp>.BaseService
        {
            public Service() : base(0xCC, 0xCD, 0x23) { }
        }
    }
}
