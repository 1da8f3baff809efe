/*
 * Ties FOCUS_SOURCE_INFO to one command message ID, which Client and Service both pass to their
 * ClientListenedCPPropManaged bases.
 */
namespace QECommon
{
    public class FocusRequestProp : ClientListenedCPPropManaged<FOCUS_SOURCE_INFO, FocusRequestProp>
    {
        protected const ushort CommandMsgID = 0x6024;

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
