/*
 * A command carrying a PROFILE_RESET_INFO under the single id 0x5243, and Client and Service both
 * bind it.
 */
namespace QECommon
{
    public class ProfileRestorePresetProp : ServiceListenedCPPropManaged<PROFILE_RESET_INFO, ProfileRestorePresetProp>
    {
        protected const ushort CommandMsgID = 0x5243;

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
