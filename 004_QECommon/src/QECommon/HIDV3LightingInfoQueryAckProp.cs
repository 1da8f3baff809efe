/*
 * ClientListenedCPPropUnmanaged over a byte; CommandMsgID 12782 is passed by both Client and
 * Service, so the two sides share it.
 */
namespace QECommon;

public class HIDV3LightingInfoQueryAckProp : ClientListenedCPPropUnmanaged<byte, HIDV3LightingInfoQueryAckProp>
{
	protected const ushort CommandMsgID = 12782;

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
