/*
 * Declares a command property carrying one EQUALIZER_PRESET_DATA; client and service both use the
 * one command id.
 */
namespace QECommon
{
    public class CaptureEqUpdatePresetProp : ServiceListenedCPPropManaged<EQUALIZER_PRESET_DATA, CaptureEqUpdatePresetProp>
    {
        protected const ushort CommandMsgID = 0x521D;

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
