/*
 * Binds NANOLEAF_CAPABILITIES to the five consecutive message IDs 0x505C to 0x5060, with no Set ID
 * declared or passed; Client and Service pass identical IDs.
 */
using QECommon.Nanoleaf;

namespace QECommon
{
    public class NanoleafCapabilitiesProp : ClientBufferRPropManaged<NANOLEAF_CAPABILITIES, NanoleafCapabilitiesProp>
    {
        protected const ushort GetMsgID = 0x505C;
        protected const ushort NotifyMsgID = 0x505D;
        protected const ushort GetRespMsgID = 0x505E;
        protected const ushort SubscribeMsgID = 0x505F;
        protected const ushort UnsubscribeMsgID = 0x5060;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order is Get, GetResp, Subscribe, Unsubscribe, Notify, although Notify is
            /// declared before GetResp; keep it when editing.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
