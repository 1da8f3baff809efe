/*
 * Binds a one-byte wireless connection state to HIDV1OperatorLocalRWNUnmanaged, using 0x68 for
 * both get and set and 0x09 for input.
 */
namespace QECommon
{
    /// <summary>
    /// Wireless Connection State 属性
    /// </summary>
    public class HIDV1WirelessConnectionStateProp : HIDV1OperatorLocalRWNUnmanaged<byte, HIDV1WirelessConnectionStateProp>
    {
        public class Service : HIDV1OperatorLocalRWNUnmanaged<byte, HIDV1WirelessConnectionStateProp>.BaseService
        {
            public Service() : base(0x68, 0x68, 0x09) { }
        }
    }
}
