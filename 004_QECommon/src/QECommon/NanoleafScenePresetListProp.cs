/*
 * Binds a list of NANOLEAF_PRESET to the five consecutive message IDs 0x503E to 0x5042, with no
 * Set ID; Client and Service pass identical IDs.
 */
using QECommon.Nanoleaf;

namespace QECommon
{
    public class NanoleafScenePresetListProp : ClientBufferListRPropManaged<NANOLEAF_PRESET, NanoleafScenePresetListProp>
    {
        protected const ushort GetMsgID = 0x503E;
        protected const ushort NotifyMsgID = 0x503F;
        protected const ushort GetRespMsgID = 0x5040;
        protected const ushort SubscribeMsgID = 0x5041;
        protected const ushort UnsubscribeMsgID = 0x5042;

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
