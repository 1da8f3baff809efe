/*
 * A byte-valued HIDV3DevInfoRWNUnmanaged property on message IDs 12758 through 12763; Client and
 * Service share them, and Service appends 3975.
 */
namespace QECommon;

public class HIDV3Button2DoublePressProp : HIDV3DevInfoRWNUnmanaged<byte, HIDV3Button2DoublePressProp>
{
	protected const ushort GetMsgID = 12758;
	protected const ushort SetMsgID = 12759;
	protected const ushort NotifyMsgID = 12760;
	protected const ushort GetRespMsgID = 12761;
	protected const ushort SubscribeMsgID = 12762;
	protected const ushort UnsubscribeMsgID = 12763;

	public class Client : BaseClient
	{
		/// <summary>
		/// Same six IDs in the same set, get, get-response, subscribe, unsubscribe, notify order as
		/// Service.
		/// </summary>
		public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
		{
		}
	}

	public class Service : BaseService
	{
		public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3975)
		{
		}
	}
}
