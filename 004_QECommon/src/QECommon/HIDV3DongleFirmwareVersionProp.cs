/*
 * Builds a raw-data property on HIDV3DevInfoRNManaged whose five message IDs run from 0x3125 to
 * 0x3129 and are given to client and service in the same order.
 */
using System.Runtime.CompilerServices;

namespace QECommon;

public class HIDV3DongleFirmwareVersionProp : HIDV3DevInfoRNManaged<HIDV3_FEATURE_RAW_DATA, HIDV3DongleFirmwareVersionProp>
{
    protected const ushort GetMsgID  = 0x3125;  // 12581
	protected const ushort NotifyMsgID  = 0x3126;  // 12582
	protected const ushort GetRespMsgID  = 0x3127;  // 12583
	protected const ushort SubscribeMsgID  = 0x3128;  // 12584
	protected const ushort UnsubscribeMsgID  = 0x3129;  // 12585

    public class Client : BaseClient
    {
        public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
        {
            
        }
    }

	public class Service : BaseService
	{
		/// <summary>
		/// The service also passes 4110 to its base.
		/// </summary>
		public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 4110) { }
	}
}
