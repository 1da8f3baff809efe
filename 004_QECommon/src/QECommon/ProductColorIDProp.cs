/*
 * A byte-valued property with get, reply, subscribe, unsubscribe and notify message ids but no set
 * id, and both nested sides share them.
 */
namespace QECommon
{
    public class ProductColorIDProp : ClientBufferRPropUnmanaged<byte, ProductColorIDProp>
    {
        protected const ushort GetMsgID = 0x101A;
        protected const ushort NotifyMsgID = 0x101B;
        protected const ushort GetRespMsgID = 0x101C;
        protected const ushort SubscribeMsgID = 0x101D;
        protected const ushort UnsubscribeMsgID = 0x101E;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments go get, reply, subscribe, unsubscribe, notify, so the base receives
            /// 0x101A, 0x101C, 0x101D, 0x101E and then 0x101B.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
