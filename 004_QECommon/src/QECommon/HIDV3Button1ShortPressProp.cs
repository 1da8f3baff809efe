/*
 * A byte-valued HIDV3DevInfoRWNUnmanaged property on message IDs 12728 through 12733; Client and
 * Service share them, and Service appends 3970.
 */
namespace QECommon;

public class HIDV3Button1ShortPressProp : HIDV3DevInfoRWNUnmanaged<byte, HIDV3Button1ShortPressProp>
{
	protected const ushort GetMsgID = 12728;
	protected const ushort SetMsgID = 12729;
	protected const ushort NotifyMsgID = 12730;
	protected const ushort GetRespMsgID = 12731;
	protected const ushort SubscribeMsgID = 12732;
	protected const ushort UnsubscribeMsgID = 12733;

	public class Client : BaseClient
	{
		/// <summary>
		/// Passes SetMsgID first although GetMsgID is declared first; Service keeps the same order
		/// and adds 3970.
		/// </summary>
		public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
		{
		}
	}

	public class Service : BaseService
	{
		public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3970)
		{
		}
	}
}
