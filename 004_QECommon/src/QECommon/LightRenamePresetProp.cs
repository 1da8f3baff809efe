namespace QECommon
{
    public class LightRenamePresetProp : ServiceListenedCPPropManaged<PRESET_RENAME, LightRenamePresetProp>
    {
        protected const ushort CommandMsgID = 0x5230;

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
