/*
 * ClientListenedCPPropUnmanaged over a byte, where Client and Service each pass the shared
 * CommandMsgID, 12785, to their bases.
 */
namespace QECommon;

public class HIDV3EQInfoAckProp : ClientListenedCPPropUnmanaged<byte, HIDV3EQInfoAckProp>
{
	protected const ushort CommandMsgID = 12785;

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
