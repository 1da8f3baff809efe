/*
 * Binds the acknowledgement MANAGED_COMMAND_ACK<PRESET_RENAME> to command ID 0x507B, one above
 * NanoleafRenamePresetProp's 0x507A, on a client-listened base.
 */
namespace QECommon
{
    public class NanoleafRenamePresetAckProp : ClientListenedCPPropManaged<MANAGED_COMMAND_ACK<PRESET_RENAME>, NanoleafRenamePresetAckProp>
    {
        protected const ushort CommandMsgID = 0x507B;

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
