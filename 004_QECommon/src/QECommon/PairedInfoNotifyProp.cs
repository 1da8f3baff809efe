/*
 * ClientBufferRPropManaged over PAIRED_IDENTIFY_INFO with five message IDs, 12788 through 12792,
 * and no set ID. Client and Service pass identical arguments in get, get-response, subscribe,
 * unsubscribe, notify order.
 */
namespace QECommon;

public class PairedInfoNotifyProp : ClientBufferRPropManaged<PAIRED_IDENTIFY_INFO, PairedInfoNotifyProp>
{
	protected const ushort GetMsgID = 12788;
	protected const ushort NotifyMsgID = 12789;
	protected const ushort GetRespMsgID = 12790;
	protected const ushort SubscribeMsgID = 12791;
	protected const ushort UnsubscribeMsgID = 12792;

	public class Client : BaseClient
	{
		public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
		{
		}
	}

	public class Service : BaseService
	{
		public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
		{
		}
	}
}
