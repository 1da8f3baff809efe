namespace QECommon
{
    public class LightUpdatePresetProp : ServiceListenedCPPropManaged<LIGHTING_PRESET_DATA, LightUpdatePresetProp>
    {
        protected const ushort CommandMsgID = 0x522D;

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
