/*
 * Binds a MACRO_ITEM_OPERATE payload to the single command ID 0x5632 on a client-listened base,
 * and Client and Service pass the same ID.
 */
namespace QECommon
{
    public class OSCMacroItemOperateProp : ClientListenedCPPropManaged<MACRO_ITEM_OPERATE, OSCMacroItemOperateProp>
    {
        protected const ushort CommandMsgID = 0x5632;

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
