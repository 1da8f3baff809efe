/*
 * RenderEqCopyPresetProp is typed on PRESET_COPY of EQUALIZER_PRESET_DATA. Client and Service both
 * pass CommandMsgID to their bases, so both ends share one id.
 */
namespace QECommon
{
    public class RenderEqCopyPresetProp : ServiceListenedCPPropManaged<PRESET_COPY<EQUALIZER_PRESET_DATA>, RenderEqCopyPresetProp>
    {
        protected const ushort CommandMsgID = 0x520B;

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
