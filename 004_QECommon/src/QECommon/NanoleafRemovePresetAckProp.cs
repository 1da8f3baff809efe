/*
 * Binds the acknowledgement MANAGED_COMMAND_ACK<STRING> to command ID 0x5073, one above
 * NanoleafRemovePresetProp's 0x5072, on a client-listened base.
 */
namespace QECommon
{
    public class NanoleafRemovePresetAckProp : ClientListenedCPPropManaged<MANAGED_COMMAND_ACK<STRING>, NanoleafRemovePresetAckProp>
    {
        protected const ushort CommandMsgID = 0x5073;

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
