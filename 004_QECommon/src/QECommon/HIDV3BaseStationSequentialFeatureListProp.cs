/*
 * HIDV3DevInfoRWNManaged over HIDV3_FEATURE_RAW_DATA, using message IDs 12764 through 12769;
 * Client and Service pass the same six, and Service appends 3988.
 */
namespace QECommon;

public class HIDV3BaseStationSequentialFeatureListProp : HIDV3DevInfoRWNManaged<HIDV3_FEATURE_RAW_DATA, HIDV3BaseStationSequentialFeatureListProp>
{
	protected const ushort GetMsgID = 12764;
	protected const ushort SetMsgID = 12765;
	protected const ushort NotifyMsgID = 12766;
	protected const ushort GetRespMsgID = 12767;
	protected const ushort SubscribeMsgID = 12768;
	protected const ushort UnsubscribeMsgID = 12769;

	public class Client : BaseClient
	{
		/// <summary>
		/// Passed in set, get, get-response, subscribe, unsubscribe, notify order, so SetMsgID
		/// comes first even though GetMsgID has the lower number.
		/// </summary>
		public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
		{
		}
	}

	public class Service : BaseService
	{
		public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3988)
		{
		}
	}
}
