/*
 * RegisterAccountProp is typed on ACCOUNT_REGISTRATION_INFO. Client and Service both pass
 * CommandMsgID to their base constructors, so both ends agree on one message id.
 */
namespace QECommon
{
    public class RegisterAccountProp : ServiceListenedCPPropManaged<ACCOUNT_REGISTRATION_INFO, RegisterAccountProp>
    {
        protected const ushort CommandMsgID = 0x600C;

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
