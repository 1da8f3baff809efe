/*
 * ClientListenedCPPropUnmanaged over a byte; Client and Service both build on CommandMsgID 12780,
 * keeping the two sides on one ID.
 */
namespace QECommon;

public class HIDV3FactoryResetAckProp : ClientListenedCPPropUnmanaged<byte, HIDV3FactoryResetAckProp>
{
	protected const ushort CommandMsgID = 12780;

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
