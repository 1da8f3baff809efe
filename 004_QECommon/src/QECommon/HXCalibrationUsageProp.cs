namespace QECommon
{
    public class HXCalibrationUsageProp : ClientBufferPropManaged<HX_CALIBRATION_USAGE, HXCalibrationUsageProp>
    {
        protected const ushort GetMsgID = 0x5113;
        protected const ushort SetMsgID = 0x5114;
        protected const ushort NotifyMsgID = 0x5115;
        protected const ushort GetRespMsgID = 0x5116;
        protected const ushort SubscribeMsgID = 0x5117;
        protected const ushort UnsubscribeMsgID = 0x5118;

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
