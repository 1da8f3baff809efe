using QECommon.FOTA;

namespace QECommon
{
    public class FOTAControllerStatusProp : ClientBufferRPropManaged<FOTA_STATUS_INFO, FOTAControllerStatusProp>
    {
        protected const ushort GetMsgID = 0x450D;
        protected const ushort NotifyMsgID = 0x450E;
        protected const ushort GetRespMsgID = 0x450F;
        protected const ushort SubscribeMsgID = 0x4510;
        protected const ushort UnsubscribeMsgID = 0x4511;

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
