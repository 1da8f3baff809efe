/*
 * Defines a command with no payload type under one ID that Client and Service both use.
 */
namespace QECommon
{
    public class FactoryResetProp : ServiceListenedCProp<FactoryResetProp>
    {
        protected const ushort CommandMsgID = 0x105E;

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
