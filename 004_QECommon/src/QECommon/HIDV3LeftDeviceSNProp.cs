/*
 * Defines a raw-data property on HIDV3DevInfoRNManaged whose message IDs 0x311B to 0x311F are
 * given to both client and service in the same order.
 */
using System.Runtime.CompilerServices;

namespace QECommon;

public class HIDV3LeftDeviceSNProp : HIDV3DevInfoRNManaged<HIDV3_FEATURE_RAW_DATA, HIDV3LeftDeviceSNProp>
{
    protected const ushort GetMsgID  = 0x311B;  // 12571
	protected const ushort NotifyMsgID  = 0x311C;  // 12572
	protected const ushort GetRespMsgID  = 0x311D;  // 12573
	protected const ushort SubscribeMsgID  = 0x311E;  // 12574
	protected const ushort UnsubscribeMsgID  = 0x311F;  // 12575

    public class Client : BaseClient
    {
        public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
        {
            
        }
    }

	public class Service : BaseService
	{
		/// <summary>
		/// The service's sixth base argument is 8.
		/// </summary>
		public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 8) { }
	}
}
