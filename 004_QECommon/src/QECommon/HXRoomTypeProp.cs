namespace QECommon
{
    public class HXRoomTypeProp : ClientBufferPropManaged<HX_ROOM_TYPE, HXRoomTypeProp>
    {
        protected const ushort GetMsgID = 0x510D;
        protected const ushort SetMsgID = 0x510E;
        protected const ushort NotifyMsgID = 0x510F;
        protected const ushort GetRespMsgID = 0x5110;
        protected const ushort SubscribeMsgID = 0x5111;
        protected const ushort UnsubscribeMsgID = 0x5112;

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
