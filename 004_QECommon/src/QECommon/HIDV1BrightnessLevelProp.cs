/*
 * Service-only prop for a byte value, passing the two codes 0xC2 and 0xC3 to its base service.
 */
namespace QECommon
{
    public class HIDV1BrightnessLevelProp : HIDV1OperatorLocalRWUnmanaged<byte, HIDV1BrightnessLevelProp>
    {
        public class Service : HIDV1OperatorLocalRWUnmanaged<byte, HIDV1BrightnessLevelProp>.BaseService
        {
            public Service() : base(0xC2, 0xC3) { }
        }
    }
}
