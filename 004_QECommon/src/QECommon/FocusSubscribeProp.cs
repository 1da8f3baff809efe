/*
 * Ties FOCUS_SUBSCRIBE_INFO to one command message ID, which Client and Service both pass to their
 * ClientListenedCPPropManaged bases.
 */
namespace QECommon
{
    public class FocusSubscribeProp : ClientListenedCPPropManaged<FOCUS_SUBSCRIBE_INFO, FocusSubscribeProp>
    {
        protected const ushort CommandMsgID = 0x6022;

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
