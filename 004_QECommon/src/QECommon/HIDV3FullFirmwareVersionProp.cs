/*
 * Builds a property carried as HIDV3_FEATURE_RAW_DATA on HIDV3DevInfoRNManaged, with message IDs
 * 0x312A to 0x312E shared in the same order by client and service.
 */
using System.Runtime.CompilerServices;

namespace QECommon;

public class HIDV3FullFirmwareVersionProp : HIDV3DevInfoRNManaged<HIDV3_FEATURE_RAW_DATA, HIDV3FullFirmwareVersionProp>
{
    protected const ushort GetMsgID  = 0x312A;  // 12586
	protected const ushort NotifyMsgID  = 0x312B;  // 12587
	protected const ushort GetRespMsgID  = 0x312C;  // 12588
	protected const ushort SubscribeMsgID  = 0x312D;  // 12589
	protected const ushort UnsubscribeMsgID  = 0x312E;  // 12590

    public class Client : BaseClient
    {
        public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
        {
            
        }
    }

	public class Service : BaseService
	{
		/// <summary>
		/// The service supplies 60 as its sixth base argument.
		/// </summary>
		public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 60) { }
	}
}
