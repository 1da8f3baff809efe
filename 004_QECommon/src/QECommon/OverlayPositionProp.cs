/*
 * Declares an OVERLAY_POSITION property on six consecutive IDs, 0x7019 to 0x701E, including a Set
 * ID; OverlayPositionProf covers the same value type as profile ID 182.
 */
namespace QECommon
{
    public class OverlayPositionProp : ClientBufferProfilePropManaged<OVERLAY_POSITION, OverlayPositionProp>
    {
        protected const ushort GetMsgID = 0x7019;
        protected const ushort SetMsgID = 0x701A;
        protected const ushort NotifyMsgID = 0x701B;
        protected const ushort GetRespMsgID = 0x701C;
        protected const ushort SubscribeMsgID = 0x701D;
        protected const ushort UnsubscribeMsgID = 0x701E;

        public class Client : BaseClient
        {
            /// <summary>
            /// SetMsgID is passed first although it is declared second, and Service repeats the
            /// order exactly.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
