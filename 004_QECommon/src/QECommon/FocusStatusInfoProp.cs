/*
 * Ties FOCUS_STATUS_INFO to one command message ID, which Client and Service both pass to their
 * ServiceListenedCPPropManaged bases.
 */
namespace QECommon
{
    public class FocusStatusInfoProp : ServiceListenedCPPropManaged<FOCUS_STATUS_INFO, FocusStatusInfoProp>
    {
        protected const ushort CommandMsgID = 0x6025;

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
