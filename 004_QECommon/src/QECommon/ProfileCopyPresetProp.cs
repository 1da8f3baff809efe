/*
 * A command carrying a PRESET_COPY of PROFILE_PRESET_DATA under the single id 0x523E, which Client
 * and Service both pass to their bases.
 */
namespace QECommon
{
    public class ProfileCopyPresetProp : ServiceListenedCPPropManaged<PRESET_COPY<PROFILE_PRESET_DATA>, ProfileCopyPresetProp>
    {
        protected const ushort CommandMsgID = 0x523E;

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
