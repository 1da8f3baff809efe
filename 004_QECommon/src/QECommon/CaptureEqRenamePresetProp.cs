/*
 * Declares a command property carrying a PRESET_RENAME; client and service are both built on the
 * one command id.
 */
namespace QECommon
{
    public class CaptureEqRenamePresetProp : ServiceListenedCPPropManaged<PRESET_RENAME, CaptureEqRenamePresetProp>
    {
        protected const ushort CommandMsgID = 0x5220;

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
