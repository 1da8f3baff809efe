namespace QECommon
{
    public class IsVisibleGameDetectionOverlayProp : ClientBufferPropUnmanaged<byte, IsVisibleGameDetectionOverlayProp>
    {
        protected const ushort GetMsgID = 0x4530;
        protected const ushort SetMsgID = 0x4531;
        protected const ushort NotifyMsgID = 0x4532;
        protected const ushort GetRespMsgID = 0x4533;
        protected const ushort SubscribeMsgID = 0x4534;
        protected const ushort UnsubscribeMsgID = 0x4535;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
