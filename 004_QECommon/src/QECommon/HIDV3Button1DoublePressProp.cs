/*
 * A byte-valued HIDV3DevInfoRWNUnmanaged property on message IDs 12740 through 12745; Client and
 * Service share them, and Service appends 3972.
 */
namespace QECommon;

public class HIDV3Button1DoublePressProp : HIDV3DevInfoRWNUnmanaged<byte, HIDV3Button1DoublePressProp>
{
	protected const ushort GetMsgID = 12740;
	protected const ushort SetMsgID = 12741;
	protected const ushort NotifyMsgID = 12742;
	protected const ushort GetRespMsgID = 12743;
	protected const ushort SubscribeMsgID = 12744;
	protected const ushort UnsubscribeMsgID = 12745;

	public class Client : BaseClient
	{
		/// <summary>
		/// Same six IDs in the same order as Service below, which differs only by its trailing
		/// 3972.
		/// </summary>
		public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
		{
		}
	}

	public class Service : BaseService
	{
		public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3972)
		{
		}
	}
}
