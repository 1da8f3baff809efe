/*
 * Ties the FEEDBACK value to one command message ID, which its Client and Service both pass to
 * their ServiceListenedCPPropManaged bases.
 */
namespace QECommon
{
    public class FeedbackReqProp : ServiceListenedCPPropManaged<FEEDBACK, FeedbackReqProp>
    {
        protected const ushort CommandMsgID = 0x4801;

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
