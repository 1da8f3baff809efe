/*
 * Declares a command with no payload type; client and service share one command id.
 */
namespace QECommon
{
    public class CursorResetNotifyProp : ClientListenedCProp<CursorResetNotifyProp>
    {
        protected const ushort CommandMsgID = 0x671B;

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
