/*
 * Ties the AUX_BIND command property to message ID 0x1507, which its Client and its Service both
 * use.
 */
namespace QECommon
{
    public class AUXInfoUpdateProp : ClientListenedCPPropManaged<AUX_BIND, AUXInfoUpdateProp>
    {
        protected const ushort CommandMsgID = 0x1507;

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
