namespace QECommon
{
    public class LightCopyPresetProp : ServiceListenedCPPropManaged<PRESET_COPY<LIGHTING_PRESET_DATA>, LightCopyPresetProp>
    {
        protected const ushort CommandMsgID = 0x522B;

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
