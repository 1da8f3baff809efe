/*
 * A command with no payload type argument under the single id 0x4311, which both nested sides
 * bind.
 */
namespace QECommon
{
    public class RCDisconnectProp : ServiceListenedCProp<RCDisconnectProp>
    {
        protected const ushort CommandMsgID = 0x4311;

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
