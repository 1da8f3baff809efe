/*
 * Binds a NANOLEAF_PRESET command to ID 0x5074 on a service-listened base;
 * NanoleafUpdatePresetAckProp replies on 0x5075 wrapping the same type.
 */
using QECommon.Nanoleaf;

namespace QECommon
{
    public class NanoleafUpdatePresetProp : ServiceListenedCPPropManaged<NANOLEAF_PRESET, NanoleafUpdatePresetProp>
    {
        protected const ushort CommandMsgID = 0x5074;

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
