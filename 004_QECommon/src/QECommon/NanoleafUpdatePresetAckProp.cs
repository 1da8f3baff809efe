/*
 * Binds MANAGED_COMMAND_ACK<NANOLEAF_PRESET> to command ID 0x5075, one above
 * NanoleafUpdatePresetProp's 0x5074, on a client-listened base shared by Client and Service.
 */
using QECommon.Nanoleaf;

namespace QECommon
{
    public class NanoleafUpdatePresetAckProp : ClientListenedCPPropManaged<MANAGED_COMMAND_ACK<NANOLEAF_PRESET>, NanoleafUpdatePresetAckProp>
    {
        protected const ushort CommandMsgID = 0x5075;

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
