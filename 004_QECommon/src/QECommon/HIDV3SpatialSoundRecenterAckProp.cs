/*
 * ClientListenedCPPropUnmanaged over a byte; Client and Service both pass CommandMsgID 12781, one
 * constant keeping the two sides on the same ID.
 */
namespace QECommon;

public class HIDV3SpatialSoundRecenterAckProp : ClientListenedCPPropUnmanaged<byte, HIDV3SpatialSoundRecenterAckProp>
{
	protected const ushort CommandMsgID = 12781;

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
