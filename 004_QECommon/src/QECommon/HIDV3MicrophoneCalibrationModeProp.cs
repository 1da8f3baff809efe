/*
 * HIDV3DevInfoWUnmanaged over a byte; Client passes SetMsgID 12778, and Service passes that same
 * ID together with 7428.
 */
namespace QECommon;

public class HIDV3MicrophoneCalibrationModeProp : HIDV3DevInfoWUnmanaged<byte, HIDV3MicrophoneCalibrationModeProp>
{
	protected const ushort SetMsgID = 12778;

	public class Client : BaseClient
	{
		public Client() : base(SetMsgID)
		{
		}
	}

	public class Service : BaseService
	{
		public Service() : base(SetMsgID, 7428)
		{
		}
	}
}
