namespace QECommon
{
    public class HeadTrackerStateProp : HIDV1OperatorRWNUnmanaged<byte, HeadTrackerStateProp>
    {
        protected const ushort GetMsgID = 0x2038;
        protected const ushort SetMsgID = 0x2039;
        protected const ushort NotifyMsgID = 0x203A;
        protected const ushort GetRespMsgID = 0x203B;
        protected const ushort SubscribeMsgID = 0x203C;
        protected const ushort UnsubscribeMsgID = 0x203D;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 0xD5, 0xD6, 0x24) { }
        }
    }
}
