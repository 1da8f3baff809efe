/*
 * ClientListenedCPPropUnmanaged over a byte; Client and Service each hand CommandMsgID 12783 to
 * their base constructors, sharing one ID.
 */
namespace QECommon;

public class HIDV3LightingInfoAckProp : ClientListenedCPPropUnmanaged<byte, HIDV3LightingInfoAckProp>
{
	protected const ushort CommandMsgID = 12783;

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
