/*
 * Declares a PRODUCT_MUTE property on IDs 0x7091 to 0x7095 with no Set ID;
 * OverlayMicMuteStatusProp uses the same value type on different IDs.
 */
namespace QECommon
{
    public class OverlayRenderMuteStatusProp : ClientBufferRPropManaged<PRODUCT_MUTE, OverlayRenderMuteStatusProp>
    {
        protected const ushort GetMsgID = 0x7091;
        protected const ushort NotifyMsgID = 0x7092;
        protected const ushort GetRespMsgID = 0x7093;
        protected const ushort SubscribeMsgID = 0x7094;
        protected const ushort UnsubscribeMsgID = 0x7095;

        public class Client : BaseClient
        {
            /// <summary>
            /// Notify goes last although it is declared second, so keep Client and Service in step.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
