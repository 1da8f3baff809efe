/*
 * An RC_CONNECTION_INFO property with get, reply, subscribe, unsubscribe and notify ids but no set
 * id, and Client and Service share them.
 */
namespace QECommon
{
    public class RCConnectionInfoProp : ClientBufferRPropManaged<RC_CONNECTION_INFO, RCConnectionInfoProp>
    {
        protected const ushort GetMsgID = 0x4306;
        protected const ushort NotifyMsgID = 0x4307;
        protected const ushort GetRespMsgID = 0x4308;
        protected const ushort SubscribeMsgID = 0x4309;
        protected const ushort UnsubscribeMsgID = 0x430A;

        public class Client : BaseClient
        {
            /// <summary>
            /// The base receives 0x4306, 0x4308, 0x4309, 0x430A and then notify's 0x4307, in role
            /// order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
