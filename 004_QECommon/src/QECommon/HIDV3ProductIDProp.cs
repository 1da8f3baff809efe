/*
 * Defines a ushort property on HIDV3DevInfoRNUnmanaged with message IDs 0x310C to 0x3110, given to
 * client and service in the same order.
 */
using System.Runtime.CompilerServices;

namespace QECommon;

public class HIDV3ProductIDProp : HIDV3DevInfoRNUnmanaged<ushort, HIDV3ProductIDProp>
{
    protected const ushort GetMsgID  = 0x310C;  // 12556
	protected const ushort NotifyMsgID  = 0x310D;  // 12557
	protected const ushort GetRespMsgID  = 0x310E;  // 12558
	protected const ushort SubscribeMsgID  = 0x310F;  // 12559
	protected const ushort UnsubscribeMsgID  = 0x3110;  // 12560

    public class Client : BaseClient
    {
        public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
        {
            
        }
    }

	public class Service : BaseService
	{
		/// <summary>
		/// The service alone passes 4 as a sixth argument.
		/// </summary>
		public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 4) { }
	}
}
