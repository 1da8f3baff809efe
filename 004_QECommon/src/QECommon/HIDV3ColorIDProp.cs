/*
 * Defines a byte-valued property on the HIDV3DevInfoRNUnmanaged base by fixing five message IDs
 * and handing them to the client and the service in one shared order.
 */
using System.Runtime.CompilerServices;

namespace QECommon;

public class HIDV3ColorIDProp : HIDV3DevInfoRNUnmanaged<byte, HIDV3ColorIDProp>
{
    protected const ushort GetMsgID  = 0x3111;  // 12561
	protected const ushort NotifyMsgID  = 0x3112;  // 12562
	protected const ushort GetRespMsgID  = 0x3113;  // 12563
	protected const ushort SubscribeMsgID  = 0x3114;  // 12564
	protected const ushort UnsubscribeMsgID  = 0x3115;  // 12565

    public class Client : BaseClient
    {
        public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
        {
            
        }
    }

	public class Service : BaseService
	{
		/// <summary>
		/// Only the service passes a sixth argument, 5, to its base.
		/// </summary>
		public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 5) { }
	}
}
