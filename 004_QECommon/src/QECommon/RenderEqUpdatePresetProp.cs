/*
 * RenderEqUpdatePresetProp is typed on EQUALIZER_PRESET_DATA. Client and Service both pass
 * CommandMsgID to their bases, so both ends share one id.
 */
namespace QECommon
{
    public class RenderEqUpdatePresetProp : ServiceListenedCPPropManaged<EQUALIZER_PRESET_DATA, RenderEqUpdatePresetProp>
    {
        protected const ushort CommandMsgID = 0x520D;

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
