/*
 * A byte-valued HIDV3DevInfoRWNUnmanaged property on message IDs 12734 through 12739, six below
 * HIDV3Button1DoublePressProp's block; Service appends 3971.
 */
namespace QECommon;

public class HIDV3Button1LongPressProp : HIDV3DevInfoRWNUnmanaged<byte, HIDV3Button1LongPressProp>
{
	protected const ushort GetMsgID = 12734;
	protected const ushort SetMsgID = 12735;
	protected const ushort NotifyMsgID = 12736;
	protected const ushort GetRespMsgID = 12737;
	protected const ushort SubscribeMsgID = 12738;
	protected const ushort UnsubscribeMsgID = 12739;

	public class Client : BaseClient
	{
		/// <summary>
		/// Set, get, get-response, subscribe, unsubscribe, notify: the order Service also uses
		/// before its extra 3971.
		/// </summary>
		public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
		{
		}
	}

	public class Service : BaseService
	{
		public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3971)
		{
		}
	}
}
