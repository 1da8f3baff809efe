/*
 * Binds MANAGED_COMMAND_ACK<NANOLEAF_PRESET> to command ID 0x5079; unlike its command
 * NanoleafResetPresetProp on 0x5078, which carries a STRING, the ack wraps a whole
 * NANOLEAF_PRESET.
 */
using QECommon.Nanoleaf;

namespace QECommon
{
    public class NanoleafResetPresetAckProp : ClientListenedCPPropManaged<MANAGED_COMMAND_ACK<NANOLEAF_PRESET>, NanoleafResetPresetAckProp>
    {
        protected const ushort CommandMsgID = 0x5079;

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
