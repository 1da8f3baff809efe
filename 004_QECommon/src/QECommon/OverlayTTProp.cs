/*
 * Declares a PRODUCT_AMBIENT property on the consecutive IDs 0x708C to 0x7090, with no Set ID,
 * shared by the nested Client and Service.
 */
namespace QECommon
{
    public class OverlayTTProp : ClientBufferRPropManaged<PRODUCT_AMBIENT, OverlayTTProp>
    {
        protected const ushort GetMsgID = 0x708C;
        protected const ushort NotifyMsgID = 0x708D;
        protected const ushort GetRespMsgID = 0x708E;
        protected const ushort SubscribeMsgID = 0x708F;
        protected const ushort UnsubscribeMsgID = 0x7090;

        public class Client : BaseClient
        {
            /// <summary>
            /// Notify is passed last, and Service repeats this order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
