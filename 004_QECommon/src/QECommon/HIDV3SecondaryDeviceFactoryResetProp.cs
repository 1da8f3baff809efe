/*
 * Declares a command-only property on HIDV3DevInfoC with command ID 0x313A for both sides; the
 * service adds 2 and 0x42.
 */
using System.Runtime.CompilerServices;

namespace QECommon;

public class HIDV3SecondaryDeviceFactoryResetProp : HIDV3DevInfoC<HIDV3SecondaryDeviceFactoryResetProp>
{
    protected const ushort CommandMsgID                 = 0x313A;//12602

    public class Client : BaseClient
    {
        public Client() : base(CommandMsgID)
        {
            
        }
    }

	public class Service : BaseService
	{
		public Service() : base(CommandMsgID, 2, 0x42) { }
	}
}
