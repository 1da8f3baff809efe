/*
 * ClientListenedCPPropUnmanaged over a byte; Client and Service both pass CommandMsgID 12787, the
 * same constant, so each side uses one ID.
 */
namespace QECommon;

public class HIDV3HeadTrackingCalibrationStateAckProp : ClientListenedCPPropUnmanaged<byte, HIDV3HeadTrackingCalibrationStateAckProp>
{
	protected const ushort CommandMsgID = 12787;

	public class Client : BaseClient
	{
		public Client() : base(CommandMsgID)
		{
		}
	}

	public class Service : BaseService
	{
		public Service() : base(CommandMsgID)
		{
		}
	}
}
