namespace QECommon
{
    public class LightingBirghtnessProp : ClientBufferPropUnmanaged<byte, LightingBirghtnessProp>
    {
        protected const ushort GetMsgID = 0x5614;
        protected const ushort SetMsgID = 0x5615;
        protected const ushort NotifyMsgID = 0x5616;
        protected const ushort GetRespMsgID = 0x5617;
        protected const ushort SubscribeMsgID = 0x5618;
        protected const ushort UnsubscribeMsgID = 0x5619;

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
