using QECommon.FOTA;

namespace QECommon
{
    public class FOTAControllerDamageInfoProp : ClientBufferRPropManaged<FOTA_CLIENT_DAMAGE_INFO, FOTAControllerDamageInfoProp>
    {
        protected const ushort GetMsgID = 0x4517;
        protected const ushort NotifyMsgID = 0x4518;
        protected const ushort GetRespMsgID = 0x4519;
        protected const ushort SubscribeMsgID = 0x451A;
        protected const ushort UnsubscribeMsgID = 0x451B;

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
