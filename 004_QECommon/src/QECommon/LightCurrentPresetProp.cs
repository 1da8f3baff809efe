namespace QECommon
{
    public class LightCurrentPresetProp : ClientBufferRPropManaged<STRING, LightCurrentPresetProp>
    {
        protected const ushort GetMsgID = 0x5221;
        protected const ushort NotifyMsgID = 0x5222;
        protected const ushort GetRespMsgID = 0x5223;
        protected const ushort SubscribeMsgID = 0x5224;
        protected const ushort UnsubscribeMsgID = 0x5225;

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
