/*
 * Declares an OVERLAY_EQUALIZER property on the consecutive IDs 0x704E to 0x7052, with no Set ID;
 * the nested Client and Service pass the same constants.
 */
namespace QECommon
{
    public class OverlayMicEqualizerProp : ClientBufferRPropManaged<OVERLAY_EQUALIZER, OverlayMicEqualizerProp>
    {
        protected const ushort GetMsgID = 0x704E;
        protected const ushort NotifyMsgID = 0x704F;
        protected const ushort GetRespMsgID = 0x7050;
        protected const ushort SubscribeMsgID = 0x7051;
        protected const ushort UnsubscribeMsgID = 0x7052;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order is Get, GetResp, Subscribe, Unsubscribe, Notify rather than the
            /// declaration order, and Service must match it.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
