/*
 * Binds an ANC_STATE value to HIDV1OperatorLocalRWNUnmanaged, with get ID 0x45, set ID 0x46 and
 * input ID 0x02.
 */
namespace QECommon
{
    /// <summary>
    /// Device ANC State 属性
    /// </summary>
    public class HIDV1ANCStateProp : HIDV1OperatorLocalRWNUnmanaged<ANC_STATE, HIDV1ANCStateProp>
    {
        public class Service : HIDV1OperatorLocalRWNUnmanaged<ANC_STATE, HIDV1ANCStateProp>.BaseService
        {
            public Service() : base(0x45, 0x46, 0x02) { }
        }
    }
}
