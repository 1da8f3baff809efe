/*
 * A byte-valued HIDV3DevInfoRWNUnmanaged property on message IDs 12752 through 12757; Client and
 * Service share them, and Service appends 3974.
 */
namespace QECommon;

public class HIDV3Button2LongPressProp : HIDV3DevInfoRWNUnmanaged<byte, HIDV3Button2LongPressProp>
{
	protected const ushort GetMsgID = 12752;
	protected const ushort SetMsgID = 12753;
	protected const ushort NotifyMsgID = 12754;
	protected const ushort GetRespMsgID = 12755;
	protected const ushort SubscribeMsgID = 12756;
	protected const ushort UnsubscribeMsgID = 12757;

	public class Client : BaseClient
	{
		/// <summary>
		/// Same set, get, get-response, subscribe, unsubscribe, notify order that Service uses
		/// before its trailing 3974.
		/// </summary>
		public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
		{
		}
	}

	public class Service : BaseService
	{
		public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3974)
		{
		}
	}
}
