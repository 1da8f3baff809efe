/*
 * RenderEqRenamePresetProp is typed on PRESET_RENAME. Client and Service both pass CommandMsgID to
 * their base constructors, so both ends share one id.
 */
namespace QECommon
{
    public class RenderEqRenamePresetProp : ServiceListenedCPPropManaged<PRESET_RENAME, RenderEqRenamePresetProp>
    {
        protected const ushort CommandMsgID = 0x5210;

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
