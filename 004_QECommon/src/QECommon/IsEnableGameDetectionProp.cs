namespace QECommon
{
    public class IsEnableGameDetectionProp : ClientBufferPropUnmanaged<byte, IsEnableGameDetectionProp>
    {
        protected const ushort GetMsgID = 0x452A;
        protected const ushort SetMsgID = 0x452B;
        protected const ushort NotifyMsgID = 0x452C;
        protected const ushort GetRespMsgID = 0x452D;
        protected const ushort SubscribeMsgID = 0x452E;
        protected const ushort UnsubscribeMsgID = 0x452F;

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
