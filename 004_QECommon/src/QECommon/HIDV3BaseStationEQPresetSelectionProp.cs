/*
 * HIDV3DevInfoWNUnmanaged over GESTURE_ROTATE_INFO; Client and Service read the one SetMsgID,
 * 12770, and Service adds 3989 as a second argument.
 */
namespace QECommon;

public class HIDV3BaseStationEQPresetSelectionProp : HIDV3DevInfoWNUnmanaged<GESTURE_ROTATE_INFO, HIDV3BaseStationEQPresetSelectionProp>
{
	protected const ushort SetMsgID = 12770;

	public class Client : BaseClient
	{
		public Client() : base(SetMsgID)
		{
		}
	}

	public class Service : BaseService
	{
		public Service() : base(SetMsgID, 3989)
		{
		}
	}
}
