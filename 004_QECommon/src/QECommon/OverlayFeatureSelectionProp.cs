/*
 * Declares a FEATURE_SELECTION property on the consecutive IDs 0x707C to 0x7080, with no Set ID;
 * its nested Client and Service share these constants.
 */
namespace QECommon
{
    public class OverlayFeatureSelectionProp : ClientBufferRPropManaged<FEATURE_SELECTION, OverlayFeatureSelectionProp>
    {
        protected const ushort GetMsgID = 0x707C;
        protected const ushort NotifyMsgID = 0x707D;
        protected const ushort GetRespMsgID = 0x707E;
        protected const ushort SubscribeMsgID = 0x707F;
        protected const ushort UnsubscribeMsgID = 0x7080;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments go Get, GetResp, Subscribe, Unsubscribe, Notify, unlike the declaration
            /// order, and Service must match it.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
