/*
 * Declares an OVERLAY_OPACITY property on six consecutive IDs, 0x700D to 0x7012, including a Set
 * ID; OverlayOpacityProf covers the same value type as profile ID 181.
 */
namespace QECommon
{
    public class OverlayOpacityProp : ClientBufferProfilePropManaged<OVERLAY_OPACITY, OverlayOpacityProp>
    {
        protected const ushort GetMsgID = 0x700D;
        protected const ushort SetMsgID = 0x700E;
        protected const ushort NotifyMsgID = 0x700F;
        protected const ushort GetRespMsgID = 0x7010;
        protected const ushort SubscribeMsgID = 0x7011;
        protected const ushort UnsubscribeMsgID = 0x7012;

        public class Client : BaseClient
        {
            /// <summary>
            /// Set comes before Get in the arguments although it is declared after it, and Service
            /// keeps the same order.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
