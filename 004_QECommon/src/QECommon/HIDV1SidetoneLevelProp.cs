/*
 * Binds SIDETONE_LEVEL to the generic HIDV1OperatorLocalRWNUnmanaged base, whose nested Service
 * receives three fixed byte codes here.
 */
namespace QECommon
{
    public class HIDV1SidetoneLevelProp : HIDV1OperatorLocalRWNUnmanaged<SIDETONE_LEVEL, HIDV1SidetoneLevelProp>
    {
        public class Service : HIDV1OperatorLocalRWNUnmanaged<SIDETONE_LEVEL, HIDV1SidetoneLevelProp>.BaseService
        {
            public Service() : base(0xC8, 0xC9, 0x21) { }
        }
    }
}
