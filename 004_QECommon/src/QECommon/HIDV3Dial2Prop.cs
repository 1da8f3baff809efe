/*
 * A byte-valued HIDV3DevInfoRWNUnmanaged property on message IDs 12722 through 12727; Client and
 * Service share them, and Service appends 3969.
 */
namespace QECommon;

public class HIDV3Dial2Prop : HIDV3DevInfoRWNUnmanaged<byte, HIDV3Dial2Prop>
{
	protected const ushort GetMsgID = 12722;
	protected const ushort SetMsgID = 12723;
	protected const ushort NotifyMsgID = 12724;
	protected const ushort GetRespMsgID = 12725;
	protected const ushort SubscribeMsgID = 12726;
	protected const ushort UnsubscribeMsgID = 12727;

	public class Client : BaseClient
	{
		/// <summary>
		/// Set, get, get-response, subscribe, unsubscribe, notify, matching Service apart from its
		/// trailing 3969.
		/// </summary>
		public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
		{
		}
	}

	public class Service : BaseService
	{
		public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3969)
		{
		}
	}
}
