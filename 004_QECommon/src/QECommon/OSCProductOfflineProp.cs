/*
 * Carries no payload type, only the command ID 0x7025, which Client and Service both pass to their
 * bases.
 */
namespace QECommon
{
    public class OSCProductOfflineProp : ClientListenedCProp<OSCProductOfflineProp>
    {
        protected const ushort CommandMsgID = 0x7025;

        public class Client : BaseClient
        {
            public Client() : base(CommandMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(CommandMsgID) { }
        }
    }
}
