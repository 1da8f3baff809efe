/*
 * Binds the acknowledgement MANAGED_COMMAND_ACK<STRING> to command ID 0x5077, one above
 * NanoleafSwitchPresetProp's 0x5076, on a client-listened base.
 */
namespace QECommon
{
    public class NanoleafSwitchPresetAckProp : ClientListenedCPPropManaged<MANAGED_COMMAND_ACK<STRING>, NanoleafSwitchPresetAckProp>
    {
        protected const ushort CommandMsgID = 0x5077;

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
