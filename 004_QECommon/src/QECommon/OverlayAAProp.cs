/*
 * Binds PRODUCT_AMBIENT to the five consecutive message IDs 0x705D to 0x7061, with no Set ID;
 * OverlayANCProp carries the same type on 0x7058 to 0x705C.
 */
namespace QECommon
{
    public class OverlayAAProp : ClientBufferRPropManaged<PRODUCT_AMBIENT, OverlayAAProp>
    {
        protected const ushort GetMsgID = 0x705D;
        protected const ushort NotifyMsgID = 0x705E;
        protected const ushort GetRespMsgID = 0x705F;
        protected const ushort SubscribeMsgID = 0x7060;
        protected const ushort UnsubscribeMsgID = 0x7061;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order is Get, GetResp, Subscribe, Unsubscribe, Notify, although Notify is
            /// declared before GetResp.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
