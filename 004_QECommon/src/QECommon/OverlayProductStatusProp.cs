namespace QECommon
{
    public class OverlayProductStatusProp : ClientListenedCPPropManaged<HIDV3_STATUS_LEVEL, OverlayProductStatusProp>
    {
        protected const ushort CommandMsgID = 0x70A5;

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
