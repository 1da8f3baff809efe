/*
 * Defines a battery-status property on HIDV3DevInfoRNUnmanaged; its five IDs are written in
 * decimal, 12596 to 12600, and are shared by client and service.
 */
using System.Runtime.CompilerServices;

namespace QECommon;

public class HIDV3RightDeviceBatteryProp : HIDV3DevInfoRNUnmanaged<HIDV3_DEVICE_BATTERY_STATUS, HIDV3RightDeviceBatteryProp>
{
    protected const ushort GetMsgID  = 12596;
	protected const ushort NotifyMsgID  = 12597;
	protected const ushort GetRespMsgID  = 12598;
	protected const ushort SubscribeMsgID  = 12599;
	protected const ushort UnsubscribeMsgID  = 12600;

    public class Client : BaseClient
    {
        public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
        {
            
        }
    }

	public class Service : BaseService
	{
		/// <summary>
		/// The service also passes 14 to its base.
		/// </summary>
		public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 14) { }
	}
}
