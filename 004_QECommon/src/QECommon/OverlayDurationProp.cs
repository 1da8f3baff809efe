/*
 * Binds OVERLAY_DURATION, the type OverlayDurationProf also stores, to the six consecutive message
 * IDs 0x7013 to 0x7018; Client and Service pass identical IDs.
 */
namespace QECommon
{
    public class OverlayDurationProp : ClientBufferProfilePropManaged<OVERLAY_DURATION, OverlayDurationProp>
    {
        protected const ushort GetMsgID = 0x7013;
        protected const ushort SetMsgID = 0x7014;
        protected const ushort NotifyMsgID = 0x7015;
        protected const ushort GetRespMsgID = 0x7016;
        protected const ushort SubscribeMsgID = 0x7017;
        protected const ushort UnsubscribeMsgID = 0x7018;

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
