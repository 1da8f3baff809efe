/*
 * Binds OVERLAY_ENABLE, the type OverlayEnableProf also stores, to the six consecutive message IDs
 * 0x7001 to 0x7006; Client and Service pass identical IDs.
 */
namespace QECommon
{
    public class OverlayEnableProp : ClientBufferProfilePropManaged<OVERLAY_ENABLE, OverlayEnableProp>
    {
        protected const ushort GetMsgID = 0x7001;
        protected const ushort SetMsgID = 0x7002;
        protected const ushort NotifyMsgID = 0x7003;
        protected const ushort GetRespMsgID = 0x7004;
        protected const ushort SubscribeMsgID = 0x7005;
        protected const ushort UnsubscribeMsgID = 0x7006;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments go in the order Set, Get, GetResp, Subscribe, Unsubscribe, Notify, which
            /// differs from the declaration order; keep it.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
