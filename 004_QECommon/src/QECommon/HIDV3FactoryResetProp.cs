/*
 * Builds a command-only property on HIDV3DevInfoC; the client and service share ID 0x3139, and the
 * service also passes 2 and 0xF.
 */
using System.Runtime.CompilerServices;

namespace QECommon;

public class HIDV3FactoryResetProp : HIDV3DevInfoC<HIDV3FactoryResetProp>
{
    protected const ushort CommandMsgID                 = 0x3139;//										12601

    public class Client : BaseClient
    {
        public Client() : base(CommandMsgID)
        {
            
        }
    }

	public class Service : BaseService
	{
		public Service() : base(CommandMsgID, 2, 0xF) { }
	}
}
