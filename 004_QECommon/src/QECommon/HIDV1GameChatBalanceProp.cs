/*
 * Binds a one-byte game chat balance to HIDV1OperatorLocalRWNUnmanaged, with get ID 0x62, set ID
 * 0x6C and input ID 0x10.
 */
namespace QECommon
{
    /// <summary>
    /// Device Game Chat Balance 属性
    /// </summary>
    public class HIDV1GameChatBalanceProp : HIDV1OperatorLocalRWNUnmanaged<byte, HIDV1GameChatBalanceProp>
    {
        public class Service : HIDV1OperatorLocalRWNUnmanaged<byte, HIDV1GameChatBalanceProp>.BaseService
        {
            public Service() : base(0x62, 0x6C, 0x10) { }
        }
    }
}
