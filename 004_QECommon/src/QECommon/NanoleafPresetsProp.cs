/*
 * Binds a list of NANOLEAF_PRESET to the five consecutive IDs 0x506B to 0x506F, which is the same
 * element type as NanoleafScenePresetListProp but a separate ID block.
 */
using QECommon.Nanoleaf;

namespace QECommon
{
    public class NanoleafPresetsProp : ClientBufferListRPropManaged<NANOLEAF_PRESET, NanoleafPresetsProp>
    {
        protected const ushort GetMsgID = 0x506B;
        protected const ushort NotifyMsgID = 0x506C;
        protected const ushort GetRespMsgID = 0x506D;
        protected const ushort SubscribeMsgID = 0x506E;
        protected const ushort UnsubscribeMsgID = 0x506F;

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
