/*
 * ClientListenedCPPropUnmanaged over a byte; Client and Service both pass CommandMsgID 12779, the
 * one constant shared by the two sides.
 */
namespace QECommon;

public class HIDV3HeartbeatAckProp : ClientListenedCPPropUnmanaged<byte, HIDV3HeartbeatAckProp>
{
	protected const ushort CommandMsgID = 12779;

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
