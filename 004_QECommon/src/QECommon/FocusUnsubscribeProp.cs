/*
 * Carries FOCUS_SUBSCRIBE_INFO, the value type FocusSubscribeProp also uses, on its own command
 * message ID shared by Client and Service.
 */
namespace QECommon
{
    public class FocusUnsubscribeProp : ClientListenedCPPropManaged<FOCUS_SUBSCRIBE_INFO, FocusUnsubscribeProp>
    {
        protected const ushort CommandMsgID = 0x6023;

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
