/*
 * Binds the acknowledgement MANAGED_COMMAND_ACK<PRESET_COPY<NANOLEAF_PRESET>> to command ID
 * 0x5071, one above NanoleafCopyPresetProp's 0x5070, and uses a client-listened base rather than
 * that command's service-listened one.
 */
using QECommon.Nanoleaf;

namespace QECommon
{
    public class NanoleafCopyPresetAckProp : ClientListenedCPPropManaged<MANAGED_COMMAND_ACK<PRESET_COPY<NANOLEAF_PRESET>>, NanoleafCopyPresetAckProp>
    {
        protected const ushort CommandMsgID = 0x5071;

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
