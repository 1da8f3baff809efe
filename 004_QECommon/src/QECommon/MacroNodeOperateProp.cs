/*
 * A command whose argument is MACRO_NODE_OPERATE, on message ID 0x5631. Client and Service both
 * pass that ID to their bases.
 */
namespace QECommon
{
    public class MacroNodeOperateProp : ServiceListenedCPPropManaged<MACRO_NODE_OPERATE, MacroNodeOperateProp>
    {
        protected const ushort CommandMsgID = 0x5631;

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
