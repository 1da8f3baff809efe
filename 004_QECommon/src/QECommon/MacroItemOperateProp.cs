/*
 * A command whose argument is MACRO_ITEM_OPERATE, on message ID 0x5630. Client and Service both
 * pass that ID to their bases.
 */
namespace QECommon
{
    public class MacroItemOperateProp : ServiceListenedCPPropManaged<MACRO_ITEM_OPERATE, MacroItemOperateProp>
    {
        protected const ushort CommandMsgID = 0x5630;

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
