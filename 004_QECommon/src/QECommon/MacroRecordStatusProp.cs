/*
 * A command whose argument is MACRO_RECORD_STATUS, on message ID 0x5633. Client and Service both
 * pass that ID to their bases.
 */
namespace QECommon
{
    public class MacroRecordStatusProp : ServiceListenedCPPropManaged<MACRO_RECORD_STATUS, MacroRecordStatusProp>
    {
        protected const ushort CommandMsgID = 0x5633;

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
