/*
 * Binds a raw byte value to HIDV1OperatorLocalRWNUnmanaged, with its nested Service handing the
 * base three fixed byte codes.
 */
namespace QECommon
{
    public class HIDV1StandbyTimerConfigurationProp : HIDV1OperatorLocalRWNUnmanaged<byte, HIDV1StandbyTimerConfigurationProp>
    {
        public class Service : HIDV1OperatorLocalRWNUnmanaged<byte, HIDV1StandbyTimerConfigurationProp>.BaseService
        {
            public Service() : base(0xC6, 0xC7, 0x20) { }
        }
    }
}
