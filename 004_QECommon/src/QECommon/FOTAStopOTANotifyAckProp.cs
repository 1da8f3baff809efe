
/*
 * Ties message ID 12699 to a command base that takes no payload type, and Client and Service each
 * pass only that one ID.
 */
namespace QECommon
{
    public class FOTAStopOTANotifyAckProp : CommandProp<FOTAStopOTANotifyAckProp>
    {
        protected const ushort CommandMsgID = 12699;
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
