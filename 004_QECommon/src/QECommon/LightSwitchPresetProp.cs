namespace QECommon
{
    public class LightSwitchPresetProp : ServiceListenedCPPropManaged<STRING, LightSwitchPresetProp>
    {
        protected const ushort CommandMsgID = 0x522E;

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
