/*
 * Declares a property carrying a STRING for cloud app configuration. Client and service share five
 * message ids.
 */
namespace QECommon
{
    public class CloudAppConfigProp : ClientBufferRPropManaged<STRING, CloudAppConfigProp>
    {
        protected const ushort GetMsgID = 0x4541;
        protected const ushort NotifyMsgID = 0x4542;
        protected const ushort GetRespMsgID = 0x4543;
        protected const ushort SubscribeMsgID = 0x4544;
        protected const ushort UnsubscribeMsgID = 0x4545;

        public class Client : BaseClient
        {
            /// <summary>
            /// Ids reach the base as get, get-response, subscribe, unsubscribe, notify. Service
            /// passes them the same way.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
