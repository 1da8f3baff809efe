/*
 * Declares a command with no payload type; client and service are both built on the one command
 * id.
 */
namespace QECommon
{
    public class CalibrationLeftEarPlaybackProp : ServiceListenedCProp<CalibrationLeftEarPlaybackProp>
    {
        protected const ushort CommandMsgID = 0x6717;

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
