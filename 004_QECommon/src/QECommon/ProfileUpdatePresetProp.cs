/*
 * A command carrying one PROFILE_PRESET_DATA under the single id 0x5240, and Client and Service
 * both bind it.
 */
namespace QECommon
{
    public class ProfileUpdatePresetProp : ServiceListenedCPPropManaged<PROFILE_PRESET_DATA, ProfileUpdatePresetProp>
    {
        protected const ushort CommandMsgID = 0x5240;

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
