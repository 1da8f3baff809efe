/*
 * Binds a PRESET_COPY<NANOLEAF_PRESET> command to ID 0x5070 on a service-listened base;
 * NanoleafCopyPresetAckProp replies on 0x5071 and wraps the same payload.
 */
using QECommon.Nanoleaf;

namespace QECommon
{
    public class NanoleafCopyPresetProp : ServiceListenedCPPropManaged<PRESET_COPY<NANOLEAF_PRESET>, NanoleafCopyPresetProp>
    {
        protected const ushort CommandMsgID = 0x5070;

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
