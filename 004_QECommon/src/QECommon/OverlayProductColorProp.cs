namespace QECommon
{
    public class OverlayProductColorProp : ClientListenedCPPropManaged<HIDV3_STATUS_LEVEL, OverlayProductColorProp>
    {
        protected const ushort CommandMsgID = 0x70A8;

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
