
/*
 * Ties message ID 12698 to a client-listened command base with no payload type, and Client and
 * Service each pass only that ID.
 */
namespace QECommon
{
    public class FOTAStopOTANotifyProp : ClientListenedCProp<FOTAStopOTANotifyProp>
    {
        protected const ushort CommandMsgID = 12698;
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
