/*
 * A command carrying a PRESET_RENAME under the single id 0x5244, and both nested sides pass this
 * same constant.
 */
namespace QECommon
{
    public class ProfileRenamePresetProp : ServiceListenedCPPropManaged<PRESET_RENAME, ProfileRenamePresetProp>
    {
        protected const ushort CommandMsgID = 0x5244;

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
