/*
 * Holds only a Service, a FuncHIDV1Command built with the code 0xDC.
 */
namespace QECommon
{
    public class HIDV1RebootProp
    {
        public class Service : FuncHIDV1Command<HIDV1RebootProp>.Service
        {
            public Service() : base(0xDC) { }
        }
    }
}
