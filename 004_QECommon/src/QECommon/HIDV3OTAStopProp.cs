
/*
 * Same shape as HIDV3OTAStartProp, except that its Service passes 259.
 */
namespace QECommon
{
    public class HIDV3OTAStopProp : HIDV3CommandLocal<HIDV3OTAStopProp>
    {
        public class Service : BaseService
        {
            public Service() : base(259) { }
        }
    }
}
