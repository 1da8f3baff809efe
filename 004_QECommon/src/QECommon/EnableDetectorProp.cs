/*
 * Defines a byte property with get, notify, get-response, subscribe and unsubscribe IDs but no set
 * ID; Client and Service take them in one order.
 */
namespace QECommon
{
    public class EnableDetectorProp : ClientBufferRPropUnmanaged<byte, EnableDetectorProp>
    {
        protected const ushort GetMsgID = 0x4548;
        protected const ushort NotifyMsgID = 0x4549;
        protected const ushort GetRespMsgID = 0x454A;
        protected const ushort SubscribeMsgID = 0x454B;
        protected const ushort UnsubscribeMsgID = 0x454C;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order here is get, get response, subscribe, unsubscribe, notify.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
