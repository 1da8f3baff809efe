/*
 * Binds the OVERLAY_EQUALIZER record to the five consecutive message IDs 0x7049 to 0x704D, with no
 * Set ID declared or passed; Client and Service pass identical IDs.
 */
namespace QECommon
{
    public class OverlayEqualizerProp : ClientBufferRPropManaged<OVERLAY_EQUALIZER, OverlayEqualizerProp>
    {
        protected const ushort GetMsgID = 0x7049;
        protected const ushort NotifyMsgID = 0x704A;
        protected const ushort GetRespMsgID = 0x704B;
        protected const ushort SubscribeMsgID = 0x704C;
        protected const ushort UnsubscribeMsgID = 0x704D;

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
