/*
 * Binds OVERLAY_CONTENT to the five consecutive message IDs 0x7026 to 0x702A, with no Set ID
 * declared or passed; Client and Service pass identical IDs.
 */
namespace QECommon
{
    public class OverlayContentSelProp : ClientBufferRPropManaged<OVERLAY_CONTENT, OverlayContentSelProp>
    {
        protected const ushort GetMsgID = 0x7026;
        protected const ushort NotifyMsgID = 0x7027;
        protected const ushort GetRespMsgID = 0x7028;
        protected const ushort SubscribeMsgID = 0x7029;
        protected const ushort UnsubscribeMsgID = 0x702A;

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
