/*
 * Ties the AUX_BIND command property to message ID 0x1502, which its Client and its Service both
 * use.
 */
namespace QECommon
{
    public class AUXBindResProp : ClientListenedCPPropManaged<AUX_BIND, AUXBindResProp>
    {
        protected const ushort CommandMsgID = 0x1502;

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
