/*
 * A command carrying one STRING under the single id 0x523F, which Client and Service both bind.
 */
namespace QECommon
{
    public class ProfileRemovePresetProp : ServiceListenedCPPropManaged<STRING, ProfileRemovePresetProp>
    {
        protected const ushort CommandMsgID = 0x523F;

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
