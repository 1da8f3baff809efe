/*
 * Gives the equalizer config property a Service; no IDs or Client are defined here.
 */
namespace QECommon
{
    public class EqualizerDataProp : EqualizerConfigProp<EqualizerDataProp>
    {
        public class Service : BaseService
        {
            public Service() : base() { }
        }
    }
}
