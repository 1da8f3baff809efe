namespace QECommon
{
    public class HXHeadSizeDataProp : ClientBufferPropManaged<HX_HEAD_SIZE_DATA, HXHeadSizeDataProp>
    {
        protected const ushort GetMsgID = 0x5107;
        protected const ushort SetMsgID = 0x5108;
        protected const ushort NotifyMsgID = 0x5109;
        protected const ushort GetRespMsgID = 0x510A;
        protected const ushort SubscribeMsgID = 0x510B;
        protected const ushort UnsubscribeMsgID = 0x510C;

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
