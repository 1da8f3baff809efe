/*
 * Declares a PRODUCT_FEATURE_STATE property on the consecutive IDs 0x70A9 to 0x70AD, with no Set
 * ID, shared by its nested Client and Service.
 */
namespace QECommon
{
    public class OverlayFeatureStateProp : ClientBufferRPropManaged<PRODUCT_FEATURE_STATE, OverlayFeatureStateProp>
    {
        protected const ushort GetMsgID = 0x70A9;
        protected const ushort NotifyMsgID = 0x70AA;
        protected const ushort GetRespMsgID = 0x70AB;
        protected const ushort SubscribeMsgID = 0x70AC;
        protected const ushort UnsubscribeMsgID = 0x70AD;

        public class Client : BaseClient
        {
            /// <summary>
            /// Uses the same argument order as Service below: Get, GetResp, Subscribe, Unsubscribe,
            /// Notify. NotifyMsgID comes last although it is declared second.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
