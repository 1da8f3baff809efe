/*
 * Binds a list of NANOLEAF_MOTION_CONFIG to the five consecutive message IDs 0x5049 to 0x504D,
 * with no Set ID; Client and Service pass identical IDs.
 */
using QECommon.Nanoleaf;

namespace QECommon
{
    public class NanoleafMotionConfigProp : ClientBufferListRPropManaged<NANOLEAF_MOTION_CONFIG, NanoleafMotionConfigProp>
    {
        protected const ushort GetMsgID = 0x5049;
        protected const ushort NotifyMsgID = 0x504A;
        protected const ushort GetRespMsgID = 0x504B;
        protected const ushort SubscribeMsgID = 0x504C;
        protected const ushort UnsubscribeMsgID = 0x504D;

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
