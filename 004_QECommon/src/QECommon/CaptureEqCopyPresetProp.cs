/*
 * Declares a command property carrying a PRESET_COPY of EQUALIZER_PRESET_DATA; client and service
 * both use the one command id.
 */
namespace QECommon
{
    public class CaptureEqCopyPresetProp : ServiceListenedCPPropManaged<PRESET_COPY<EQUALIZER_PRESET_DATA>, CaptureEqCopyPresetProp>
    {
        protected const ushort CommandMsgID = 0x521B;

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
