/*
 * A one-message command carrying a USER_PROFILE_CREATION_PRESET, and Client and Service both bind
 * the single id 0x523C through the shared constant.
 */
namespace QECommon
{
    public class ProfileAddPresetProp : ServiceListenedCPPropManaged<USER_PROFILE_CREATION_PRESET, ProfileAddPresetProp>
    {
        protected const ushort CommandMsgID = 0x523C;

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
