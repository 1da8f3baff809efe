namespace QECommon
{
    public class HXCalibrationFileProp : ClientBufferPropManaged<HX_CALIBRATION_FILE, HXCalibrationFileProp>
    {
        protected const ushort GetMsgID = 0x5119;
        protected const ushort SetMsgID = 0x511A;
        protected const ushort NotifyMsgID = 0x511B;
        protected const ushort GetRespMsgID = 0x511C;
        protected const ushort SubscribeMsgID = 0x511D;
        protected const ushort UnsubscribeMsgID = 0x511E;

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
