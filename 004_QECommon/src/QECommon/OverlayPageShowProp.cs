/*
 * Declares an OVERLAY_PAGE_SHOW property on the consecutive IDs 0x7077 to 0x707B, with no Set ID,
 * shared by the nested Client and Service.
 */
namespace QECommon
{
    public class OverlayPageShowProp : ClientBufferRPropManaged<OVERLAY_PAGE_SHOW, OverlayPageShowProp>
    {
        protected const ushort GetMsgID = 0x7077;
        protected const ushort NotifyMsgID = 0x7078;
        protected const ushort GetRespMsgID = 0x7079;
        protected const ushort SubscribeMsgID = 0x707A;
        protected const ushort UnsubscribeMsgID = 0x707B;

        public class Client : BaseClient
        {
            /// <summary>
            /// Notify is passed last although it is declared second, and Service must use this same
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
