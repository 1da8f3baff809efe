/*
 * Binds a command whose argument is ACCOUNT_LOGIN_INFO to message ID 0x600D. Client and Service
 * both pass that one ID to their bases.
 */
namespace QECommon
{
    public class LoginAccountProp : ServiceListenedCPPropManaged<ACCOUNT_LOGIN_INFO, LoginAccountProp>
    {
        protected const ushort CommandMsgID = 0x600D;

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
