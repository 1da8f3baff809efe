namespace QECommon
{
    public class LightPresetsProp : ClientBufferListRPropManaged<LIGHTING_PRESET_DATA, LightPresetsProp>
    {
        protected const ushort GetMsgID = 0x5226;
        protected const ushort NotifyMsgID = 0x5227;
        protected const ushort GetRespMsgID = 0x5228;
        protected const ushort SubscribeMsgID = 0x5229;
        protected const ushort UnsubscribeMsgID = 0x522A;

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
