namespace QECommon
{
    public class HXSpatialSoundTypeProp : ClientBufferPropManaged<HX_SPATIAL_SOUND_TYPE, HXSpatialSoundTypeProp>
    {
        protected const ushort GetMsgID = 0x5101;
        protected const ushort SetMsgID = 0x5102;
        protected const ushort NotifyMsgID = 0x5103;
        protected const ushort GetRespMsgID = 0x5104;
        protected const ushort SubscribeMsgID = 0x5105;
        protected const ushort UnsubscribeMsgID = 0x5106;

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
