/*
 * Declares a PRODUCT_POLAR_PATTERN property on IDs 0x7072 to 0x7076 without a Set ID. It is
 * separate from PolarPatternProp, which uses POLAR_PATTERN and IDs in the 0x1040 range.
 */
namespace QECommon
{
    public class OverlayPolarPatternProp : ClientBufferRPropManaged<PRODUCT_POLAR_PATTERN, OverlayPolarPatternProp>
    {
        protected const ushort GetMsgID = 0x7072;
        protected const ushort NotifyMsgID = 0x7073;
        protected const ushort GetRespMsgID = 0x7074;
        protected const ushort SubscribeMsgID = 0x7075;
        protected const ushort UnsubscribeMsgID = 0x7076;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order Get, GetResp, Subscribe, Unsubscribe, Notify matches Service below.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
