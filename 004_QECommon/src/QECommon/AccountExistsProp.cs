/*
 * Ties the ACCOUNT_DATA command property to message ID 0x600B, which its Client and its Service
 * both use.
 */
namespace QECommon
{
    public class AccountExistsProp : ServiceListenedCPPropManaged<ACCOUNT_DATA, AccountExistsProp>
    {
        protected const ushort CommandMsgID = 0x600B;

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
