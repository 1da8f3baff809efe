/*
 * Declares a command-only property on HIDV3DevInfoC: the client receives just the command ID, and
 * the service adds 4 and 0x43.
 */
using System.Runtime.CompilerServices;

namespace QECommon;

public class HIDV3DynamicSurroundHeartbeatProp : HIDV3DevInfoC<HIDV3DynamicSurroundHeartbeatProp>
{
    protected const ushort CommandMsgID                 = 0x3106;//12550

    public class Client : BaseClient
    {
        public Client() : base(CommandMsgID)
        {
            
        }
    }

	public class Service : BaseService
	{
		public Service() : base(CommandMsgID, 4, 0x43) { }
	}
}
