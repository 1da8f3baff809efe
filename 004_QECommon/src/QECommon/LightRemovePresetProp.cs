namespace QECommon
{
    public class LightRemovePresetProp : ServiceListenedCPPropManaged<STRING, LightRemovePresetProp>
    {
        protected const ushort CommandMsgID = 0x522C;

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
