/*
 * Ties the AUX_BIND command property to message ID 0x1501, which its Client and its Service both
 * use.
 */
namespace QECommon
{
    public class AUXBindReqProp : ServiceListenedCPPropManaged<AUX_BIND, AUXBindReqProp>
    {
        protected const ushort CommandMsgID = 0x1501;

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
