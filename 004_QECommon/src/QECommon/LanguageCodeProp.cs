namespace QECommon
{
    public class LanguageCodeProp : ClientBufferRPropManaged<STRING, LanguageCodeProp>
    {
        protected const ushort GetMsgID = 0x7067;
        protected const ushort NotifyMsgID = 0x7068;
        protected const ushort GetRespMsgID = 0x7069;
        protected const ushort SubscribeMsgID = 0x706A;
        protected const ushort UnsubscribeMsgID = 0x706B;

        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
