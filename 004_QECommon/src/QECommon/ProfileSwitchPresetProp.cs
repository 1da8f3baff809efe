/*
 * A command carrying one STRING under the single id 0x5241, and both nested sides bind this
 * constant.
 */
namespace QECommon
{
    public class ProfileSwitchPresetProp : ServiceListenedCPPropManaged<STRING, ProfileSwitchPresetProp>
    {
        protected const ushort CommandMsgID = 0x5241;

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
