
/*
 * A command with no payload type and only a Service, which passes 257.
 */
namespace QECommon
{
    public class HIDV3OTAStartProp : HIDV3CommandLocal<HIDV3OTAStartProp>
    {
        public class Service : BaseService
        {
            public Service() : base(257) { }
        }
    }
}
