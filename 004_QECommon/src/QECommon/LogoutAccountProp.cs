/*
 * A command with no value type parameter, bound to message ID 0x6010. Client and Service must both
 * pass that same ID.
 */
namespace QECommon
{
    public class LogoutAccountProp : ServiceListenedCProp<LogoutAccountProp>
    {
        protected const ushort CommandMsgID = 0x6010;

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
