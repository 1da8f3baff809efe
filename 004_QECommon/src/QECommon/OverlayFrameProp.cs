/*
 * Declares an OVERLAY_FRAME property with six consecutive IDs, 0x701F to 0x7024, including a Set
 * ID; OverlayFrameProf handles the same value type under profile ID 180.
 */
namespace QECommon
{
    public class OverlayFrameProp : ClientBufferProfilePropManaged<OVERLAY_FRAME, OverlayFrameProp>
    {
        protected const ushort GetMsgID = 0x701F;
        protected const ushort SetMsgID = 0x7020;
        protected const ushort NotifyMsgID = 0x7021;
        protected const ushort GetRespMsgID = 0x7022;
        protected const ushort SubscribeMsgID = 0x7023;
        protected const ushort UnsubscribeMsgID = 0x7024;

        public class Client : BaseClient
        {
            /// <summary>
            /// SetMsgID goes first here although it is declared second, and Service uses the
            /// identical order.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
