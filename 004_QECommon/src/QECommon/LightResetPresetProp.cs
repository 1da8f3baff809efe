namespace QECommon
{
    public class LightResetPresetProp : ServiceListenedCPPropManaged<STRING, LightResetPresetProp>
    {
        protected const ushort CommandMsgID = 0x522F;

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
