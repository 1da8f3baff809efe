/*
 * Service-only write prop for a FACTORY_RESET value, passing the single code 0xDB to its base.
 */
namespace QECommon
{
    public class HIDV1FactoryResetProp : HIDV1OperatorLocalWUnmanaged<FACTORY_RESET, HIDV1FactoryResetProp>
    {
        public class Service : HIDV1OperatorLocalWUnmanaged<FACTORY_RESET, HIDV1FactoryResetProp>.BaseService
        {
            public Service() : base(0xDB) { }
        }
    }
}
