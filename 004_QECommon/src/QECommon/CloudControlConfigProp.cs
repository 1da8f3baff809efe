/*
 * Declares a property carrying a STRING for cloud control configuration. Client and service share
 * five message ids.
 */
namespace QECommon
{
    public class CloudControlConfigProp : ClientBufferRPropManaged<STRING, CloudControlConfigProp>
    {
        protected const ushort GetMsgID = 0x4557;
        protected const ushort NotifyMsgID = 0x4558;
        protected const ushort GetRespMsgID = 0x4559;
        protected const ushort SubscribeMsgID = 0x455A;
        protected const ushort UnsubscribeMsgID = 0x455B;

        public class Client : BaseClient
        {
            /// <summary>
            /// Order given to the base: get 0x4557, get-response 0x4559, subscribe 0x455A,
            /// unsubscribe 0x455B, then notify 0x4558.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
