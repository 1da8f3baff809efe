/*
 * Binds MODE_TYPE to the six consecutive message IDs 0x5038 to 0x503D on a managed base, and
 * Client and Service pass identical IDs.
 */
using QECommon.Nanoleaf;

namespace QECommon
{
    public class NanoleafLightingModeTypeProp : ClientBufferPropManaged<MODE_TYPE, NanoleafLightingModeTypeProp>
    {
        protected const ushort GetMsgID = 0x5038;
        protected const ushort SetMsgID = 0x5039;
        protected const ushort NotifyMsgID = 0x503A;
        protected const ushort GetRespMsgID = 0x503B;
        protected const ushort SubscribeMsgID = 0x503C;
        protected const ushort UnsubscribeMsgID = 0x503D;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments go in the order Set, Get, GetResp, Subscribe, Unsubscribe, Notify, which
            /// differs from the declaration order; keep it when editing.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
