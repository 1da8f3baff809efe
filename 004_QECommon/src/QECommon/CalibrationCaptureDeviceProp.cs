/*
 * Declares a command property carrying an AUDIO_DEVICE_PATH, with client and service both built on
 * the one command id.
 */
namespace QECommon
{
    public class CalibrationCaptureDeviceProp : ClientListenedCPPropManaged<AUDIO_DEVICE_PATH, CalibrationCaptureDeviceProp>
    {
        protected const ushort CommandMsgID = 0x5510;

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
