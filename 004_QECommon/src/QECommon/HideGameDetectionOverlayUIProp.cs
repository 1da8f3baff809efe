namespace QECommon
{
    public class HideGameDetectionOverlayUIProp : ClientListenedCProp<HideGameDetectionOverlayUIProp>
    {
        protected const ushort CommandMsgID = 0x4556;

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
