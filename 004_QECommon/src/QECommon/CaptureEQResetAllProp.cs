/*
 * Declares a command with no payload type; client and service share one command id.
 */
namespace QECommon
{
    public class CaptureEQResetAllProp : ServiceListenedCProp<CaptureEQResetAllProp>
    {
        protected const ushort CommandMsgID = 0x524F;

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
