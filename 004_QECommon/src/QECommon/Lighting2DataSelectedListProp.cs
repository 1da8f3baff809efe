namespace QECommon
{
    public class Lighting2DataSelectedListProp : ClientBufferListPropManaged<LIGHTING2_EFFECT, Lighting2DataSelectedListProp>
    {
        protected const ushort GetMsgID = 0x5620;
        protected const ushort SetMsgID = 0x5621;
        protected const ushort NotifyMsgID = 0x5622;
        protected const ushort GetRespMsgID = 0x5623;
        protected const ushort SubscribeMsgID = 0x5624;
        protected const ushort UnsubscribeMsgID = 0x5625;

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
