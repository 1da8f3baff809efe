/*
 * Defines a property carried as HIDV3_FEATURE_RAW_DATA on the HIDV3DevInfoRNManaged base, using
 * the consecutive IDs 0x3116 to 0x311A for both client and service.
 */
using System.Runtime.CompilerServices;

namespace QECommon;

public class HIDV3DeviceNameProp : HIDV3DevInfoRNManaged<HIDV3_FEATURE_RAW_DATA, HIDV3DeviceNameProp>
{
    protected const ushort GetMsgID  = 0x3116;  // 12566
	protected const ushort NotifyMsgID  = 0x3117;  // 12567
	protected const ushort GetRespMsgID  = 0x3118;  // 12568
	protected const ushort SubscribeMsgID  = 0x3119;  // 12569
	protected const ushort UnsubscribeMsgID  = 0x311A;  // 12570

    public class Client : BaseClient
    {
        public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
        {
            
        }
    }

	public class Service : BaseService
	{
		/// <summary>
		/// The service adds 6 as a sixth base argument.
		/// </summary>
		public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 6) { }
	}
}
