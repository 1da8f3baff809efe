/*
 * HIDV3DevInfoWUnmanaged over HIDV3_OPERATION_STATUS; Client passes SetMsgID 12777, and Service
 * passes that same ID followed by 7424.
 */
namespace QECommon;

public class HIDV3HeadTrackingCalibrationStateProp : HIDV3DevInfoWUnmanaged<HIDV3_OPERATION_STATUS, HIDV3HeadTrackingCalibrationStateProp>
{
	protected const ushort SetMsgID = 12777;

	public class Client : BaseClient
	{
		public Client() : base(SetMsgID)
		{
		}
	}

	public class Service : BaseService
	{
		public Service() : base(SetMsgID, 7424)
		{
		}
	}
}
