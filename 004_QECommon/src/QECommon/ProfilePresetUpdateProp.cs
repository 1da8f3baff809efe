/*
 * A command carrying one PROFILE_PRESET_DATA under id 0x5236, built on ClientListenedCPPropManaged
 * and shared by both nested sides.
 */
namespace QECommon
{
    public class ProfilePresetUpdateProp : ClientListenedCPPropManaged<PROFILE_PRESET_DATA, ProfilePresetUpdateProp>
    {
        protected const ushort CommandMsgID = 0x5236;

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
