/*
 * Binds PRODUCT_AMBIENT to the five consecutive message IDs 0x7058 to 0x705C, with no Set ID;
 * OverlayAAProp uses the same type on the next block.
 */
namespace QECommon
{
    public class OverlayANCProp : ClientBufferRPropManaged<PRODUCT_AMBIENT, OverlayANCProp>
    {
        protected const ushort GetMsgID = 0x7058;
        protected const ushort NotifyMsgID = 0x7059;
        protected const ushort GetRespMsgID = 0x705A;
        protected const ushort SubscribeMsgID = 0x705B;
        protected const ushort UnsubscribeMsgID = 0x705C;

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
