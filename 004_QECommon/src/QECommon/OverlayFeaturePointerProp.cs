/*
 * Declares a FEATURE_SELECTION property on IDs 0x7081 to 0x7085, sharing its value type but none
 * of its IDs with OverlayFeatureSelectionProp.
 */
namespace QECommon
{
    public class OverlayFeaturePointerProp : ClientBufferRPropManaged<FEATURE_SELECTION, OverlayFeaturePointerProp>
    {
        protected const ushort GetMsgID = 0x7081;
        protected const ushort NotifyMsgID = 0x7082;
        protected const ushort GetRespMsgID = 0x7083;
        protected const ushort SubscribeMsgID = 0x7084;
        protected const ushort UnsubscribeMsgID = 0x7085;

        public class Client : BaseClient
        {
            /// <summary>
            /// The argument order (Get, GetResp, Subscribe, Unsubscribe, Notify) differs from the
            /// declaration order, and Service repeats it exactly.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
