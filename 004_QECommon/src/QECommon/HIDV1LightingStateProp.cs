/*
 * Binds a one-byte lighting state to HIDV1OperatorLocalRWNUnmanaged, with get ID 0x4A, set ID 0x4B
 * and input ID 0x07.
 */
namespace QECommon
{
    /// <summary>
    /// Lighting State 属性
    /// </summary>
    public class HIDV1LightingStateProp : HIDV1OperatorLocalRWNUnmanaged<byte, HIDV1LightingStateProp>
    {
        public class Service : HIDV1OperatorLocalRWNUnmanaged<byte, HIDV1LightingStateProp>.BaseService
        {
            public Service() : base(0x4A, 0x4B, 0x07) { }
        }
    }
}
