/*
 * Declares a PRODUCT_MUTE property on IDs 0x7035 to 0x7039 with no Set ID;
 * OverlayRenderMuteStatusProp carries the same value type on different IDs.
 */
namespace QECommon
{
    public class OverlayMicMuteStatusProp : ClientBufferRPropManaged<PRODUCT_MUTE, OverlayMicMuteStatusProp>
    {
        protected const ushort GetMsgID = 0x7035;
        protected const ushort NotifyMsgID = 0x7036;
        protected const ushort GetRespMsgID = 0x7037;
        protected const ushort SubscribeMsgID = 0x7038;
        protected const ushort UnsubscribeMsgID = 0x7039;

        public class Client : BaseClient
        {
            /// <summary>
            /// Client and Service pass identical arguments in identical order, so their five IDs
            /// line up.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
