namespace QECommon
{
    public class IsMacroFirstProp : ClientBufferProfilePropUnmanaged<byte, IsMacroFirstProp>
    {
        protected const ushort GetMsgID = 0x5634;
        protected const ushort SetMsgID = 0x5635;
        protected const ushort NotifyMsgID = 0x5636;
        protected const ushort GetRespMsgID = 0x5637;
        protected const ushort SubscribeMsgID = 0x5638;
        protected const ushort UnsubscribeMsgID = 0x5639;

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
