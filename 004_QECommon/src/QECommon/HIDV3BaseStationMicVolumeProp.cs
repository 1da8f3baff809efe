/*
 * HIDV3DevInfoRWNUnmanaged over GESTURE_ROTATE_INFO with six message IDs, 12771 through 12776,
 * shared by the nested Client and Service; Service also passes 3990.
 */
namespace QECommon;

public class HIDV3BaseStationMicVolumeProp : HIDV3DevInfoRWNUnmanaged<GESTURE_ROTATE_INFO, HIDV3BaseStationMicVolumeProp>
{
	protected const ushort GetMsgID = 12771;
	protected const ushort SetMsgID = 12772;
	protected const ushort NotifyMsgID = 12773;
	protected const ushort GetRespMsgID = 12774;
	protected const ushort SubscribeMsgID = 12775;
	protected const ushort UnsubscribeMsgID = 12776;

	public class Client : BaseClient
	{
		/// <summary>
		/// Arguments go set, get, get-response, subscribe, unsubscribe, notify, which is not the
		/// order the constants are declared in.
		/// </summary>
		public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
		{
		}
	}

	public class Service : BaseService
	{
		public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3990)
		{
		}
	}
}
