/*
 * Binds a one-byte microphone state to HIDV1OperatorLocalRWNUnmanaged, using 0x67 as both the get
 * and set ID and 0x06 as the input ID.
 */
namespace QECommon
{
    /// <summary>
    /// Microphone State 属性
    /// </summary>
    public class HIDV1MicrophoneStateProp : HIDV1OperatorLocalRWNUnmanaged<byte, HIDV1MicrophoneStateProp>
    {
        public class Service : HIDV1OperatorLocalRWNUnmanaged<byte, HIDV1MicrophoneStateProp>.BaseService
        {
            public Service() : base(0x67, 0x67, 0x06) { }
        }
    }
}
