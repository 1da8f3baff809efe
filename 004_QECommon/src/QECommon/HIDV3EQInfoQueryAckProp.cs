/*
 * ClientListenedCPPropUnmanaged over a byte; the one CommandMsgID, 12784, goes to both the Client
 * and the Service base constructors.
 */
namespace QECommon;

public class HIDV3EQInfoQueryAckProp : ClientListenedCPPropUnmanaged<byte, HIDV3EQInfoQueryAckProp>
{
	protected const ushort CommandMsgID = 12784;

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
