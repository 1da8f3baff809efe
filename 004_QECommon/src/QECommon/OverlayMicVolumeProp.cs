/*
 * Declares a PRODUCT_VOLUME property on IDs 0x7030 to 0x7034 with no Set ID; the render volume and
 * product volume properties reuse this value type on other IDs.
 */
namespace QECommon
{
    public class OverlayMicVolumeProp : ClientBufferRPropManaged<PRODUCT_VOLUME, OverlayMicVolumeProp>
    {
        protected const ushort GetMsgID = 0x7030;
        protected const ushort NotifyMsgID = 0x7031;
        protected const ushort GetRespMsgID = 0x7032;
        protected const ushort SubscribeMsgID = 0x7033;
        protected const ushort UnsubscribeMsgID = 0x7034;

        public class Client : BaseClient
        {
            /// <summary>
            /// NotifyMsgID is passed last, and Service uses the same order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
