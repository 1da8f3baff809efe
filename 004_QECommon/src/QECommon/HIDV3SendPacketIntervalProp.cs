/*
 * Builds a ushort property on HIDV3DevInfoRNUnmanaged, with message IDs 0x3107 to 0x310B passed in
 * one order to client and service.
 */
using System.Runtime.CompilerServices;

namespace QECommon;

public class HIDV3SendPacketIntervalProp : HIDV3DevInfoRNUnmanaged<ushort, HIDV3SendPacketIntervalProp>
{
    protected const ushort GetMsgID  = 0x3107;  // 12551
	protected const ushort NotifyMsgID  = 0x3108;  // 12552
	protected const ushort GetRespMsgID  = 0x3109;  // 12553
	protected const ushort SubscribeMsgID  = 0x310A;  // 12554
	protected const ushort UnsubscribeMsgID  = 0x310B;  // 12555

    public class Client : BaseClient
    {
        public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
        {
            
        }
    }

	public class Service : BaseService
	{
		/// <summary>
		/// Only the service passes the extra argument 3.
		/// </summary>
		public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3) { }
	}
}
