/*
 * ClientListenedCPPropUnmanaged over a byte; Client and Service both pass CommandMsgID 12786, so
 * the two sides use the same ID.
 */
namespace QECommon;

public class HIDV3EQCurveAckProp : ClientListenedCPPropUnmanaged<byte, HIDV3EQCurveAckProp>
{
	protected const ushort CommandMsgID = 12786;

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
