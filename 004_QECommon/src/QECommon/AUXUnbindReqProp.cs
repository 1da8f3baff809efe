/*
 * Ties a command property with a byte payload to message ID 0x1503, which its Client and its
 * Service both use.
 */
namespace QECommon
{
    public class AUXUnbindReqProp : ServiceListenedCPPropUnmanaged<byte, AUXUnbindReqProp>
    {
        protected const ushort CommandMsgID = 0x1503;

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
