/*
 * Defines a property holding HIDV3_DEVICE_BATTERY_STATUS on the HIDV3DevInfoRNUnmanaged base, with
 * message IDs 0x312F to 0x3133 handed to client and service in one order.
 */
using System.Runtime.CompilerServices;

namespace QECommon;

public class HIDV3LeftDeviceBatteryProp : HIDV3DevInfoRNUnmanaged<HIDV3_DEVICE_BATTERY_STATUS, HIDV3LeftDeviceBatteryProp>
{
    protected const ushort GetMsgID  = 0x312F;  // 12591
	protected const ushort NotifyMsgID  = 0x3130;  // 12592
	protected const ushort GetRespMsgID  = 0x3131;  // 12593
	protected const ushort SubscribeMsgID  = 0x3132;  // 12594
	protected const ushort UnsubscribeMsgID  = 0x3133;  // 12595

    public class Client : BaseClient
    {
        public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
        {
            
        }
    }

	public class Service : BaseService
	{
		/// <summary>
		/// The service also passes 13 to its base.
		/// </summary>
		public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 13) { }
	}
}
