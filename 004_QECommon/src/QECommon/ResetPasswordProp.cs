/*
 * ResetPasswordProp is typed on ACCOUNT_DATA. Client and Service both pass CommandMsgID to their
 * base constructors, so both ends share one message id.
 */
namespace QECommon
{
    public class ResetPasswordProp : ServiceListenedCPPropManaged<ACCOUNT_DATA, ResetPasswordProp>
    {
        protected const ushort CommandMsgID = 0x600F;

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
