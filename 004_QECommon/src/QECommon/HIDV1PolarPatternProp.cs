/*
 * Binds a POLAR_PATTERN value to HIDV1OperatorLocalRWNUnmanaged, using 0x76 for both get and set
 * and 0x11 for input.
 */
namespace QECommon
{
    public class HIDV1PolarPatternProp : HIDV1OperatorLocalRWNUnmanaged<POLAR_PATTERN, HIDV1PolarPatternProp>
    {
        public class Service : HIDV1OperatorLocalRWNUnmanaged<POLAR_PATTERN, HIDV1PolarPatternProp>.BaseService
        {
            public Service() : base(0x76, 0x76, 0x11) { }
        }
    }
}
