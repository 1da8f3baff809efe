/*
 * A command carrying one STRING under the single id 0x523D, shared by the Client and Service
 * sides.
 */
namespace QECommon
{
    public class ProfileSavePresetProp : ServiceListenedCPPropManaged<STRING, ProfileSavePresetProp>
    {
        protected const ushort CommandMsgID = 0x523D;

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
