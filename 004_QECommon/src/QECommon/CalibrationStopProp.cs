/*
 * Declares a command with no payload type; client and service share one command id.
 */
namespace QECommon
{
    public class CalibrationStopProp : ServiceListenedCProp<CalibrationStopProp>
    {
        protected const ushort CommandMsgID = 0x6716;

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
