/*
 * A command carrying one STRING under the single id 0x5242, bound identically by Client and
 * Service.
 */
namespace QECommon
{
    public class ProfileResetPresetProp : ServiceListenedCPPropManaged<STRING, ProfileResetPresetProp>
    {
        protected const ushort CommandMsgID = 0x5242;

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
