/*
 * Ties a byte payload to one command ID, one above that of FactoryResetProp, shared by Client and
 * Service.
 */
namespace QECommon
{
    public class FactoryResetAckProp : ClientListenedCPPropUnmanaged<byte, FactoryResetAckProp>
    {
        protected const ushort CommandMsgID = 0x105F;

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
