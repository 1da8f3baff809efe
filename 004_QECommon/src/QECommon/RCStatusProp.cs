/*
 * A REMOTE_CONTROL_STATUS property with get, reply, subscribe, unsubscribe and notify ids and no
 * set id, shared by both nested sides.
 */
namespace QECommon
{
    public class RCStatusProp : ClientBufferRPropManaged<REMOTE_CONTROL_STATUS, RCStatusProp>
    {
        protected const ushort GetMsgID = 0x4301;
        protected const ushort NotifyMsgID = 0x4302;
        protected const ushort GetRespMsgID = 0x4303;
        protected const ushort SubscribeMsgID = 0x4304;
        protected const ushort UnsubscribeMsgID = 0x4305;

        public class Client : BaseClient
        {
            /// <summary>
            /// The base receives 0x4301, 0x4303, 0x4304, 0x4305 and then notify's 0x4302, in role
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
