/*
 * Binds a PRESET_RENAME command to ID 0x507A on a service-listened base;
 * NanoleafRenamePresetAckProp replies on 0x507B wrapping the same type.
 */
namespace QECommon
{
    public class NanoleafRenamePresetProp : ServiceListenedCPPropManaged<PRESET_RENAME, NanoleafRenamePresetProp>
    {
        protected const ushort CommandMsgID = 0x507A;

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
