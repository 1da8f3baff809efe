/*
 * A byte-valued HIDV3DevInfoRWNUnmanaged property on message IDs 12746 through 12751; Client and
 * Service share them, and Service appends 3973.
 */
namespace QECommon;

public class HIDV3Button2ShortPressProp : HIDV3DevInfoRWNUnmanaged<byte, HIDV3Button2ShortPressProp>
{
	protected const ushort GetMsgID = 12746;
	protected const ushort SetMsgID = 12747;
	protected const ushort NotifyMsgID = 12748;
	protected const ushort GetRespMsgID = 12749;
	protected const ushort SubscribeMsgID = 12750;
	protected const ushort UnsubscribeMsgID = 12751;

	public class Client : BaseClient
	{
		/// <summary>
		/// SetMsgID leads although it is declared second; Service repeats this order before its
		/// extra 3973.
		/// </summary>
		public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
		{
		}
	}

	public class Service : BaseService
	{
		public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3973)
		{
		}
	}
}
