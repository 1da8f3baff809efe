/*
 * Defines a raw-data property on HIDV3DevInfoRNManaged with IDs 0x3120 to 0x3124, passed to client
 * and service as Get, GetResp, Subscribe, Unsubscribe and then Notify.
 */
using System.Runtime.CompilerServices;

namespace QECommon;

public class HIDV3FirmwareVersionProp : HIDV3DevInfoRNManaged<HIDV3_FEATURE_RAW_DATA, HIDV3FirmwareVersionProp>
{
    protected const ushort GetMsgID  = 0x3120;  // 12576
	protected const ushort NotifyMsgID  = 0x3121;  // 12577
	protected const ushort GetRespMsgID  = 0x3122;  // 12578
	protected const ushort SubscribeMsgID  = 0x3123;  // 12579
	protected const ushort UnsubscribeMsgID  = 0x3124;  // 12580

    public class Client : BaseClient
    {
        public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
        {
            
        }
    }

	public class Service : BaseService
	{
		/// <summary>
		/// Only the service passes the extra argument 12.
		/// </summary>
		public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 12) { }
	}
}
