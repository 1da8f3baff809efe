/*
 * Builds a ushort property on HIDV3DevInfoRNUnmanaged, with message IDs 0x3101 to 0x3105 passed in
 * one shared order to client and service.
 */
using System.Runtime.CompilerServices;

namespace QECommon;

public class HIDV3MTUProp : HIDV3DevInfoRNUnmanaged<ushort, HIDV3MTUProp>
{
    protected const ushort GetMsgID  = 0x3101;  // 12545
	protected const ushort NotifyMsgID  = 0x3102;  // 12546
	protected const ushort GetRespMsgID  = 0x3103;  // 12547
	protected const ushort SubscribeMsgID  = 0x3104;  // 12548
	protected const ushort UnsubscribeMsgID  = 0x3105;  // 12549

    public class Client : BaseClient
    {
        public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
        {
            
        }
    }

	public class Service : BaseService
	{
		/// <summary>
		/// Only the service adds 1 as an extra argument.
		/// </summary>
		public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 1) { }
	}
}
