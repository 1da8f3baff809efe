/*
 * Gives the STRING profile buffer property six consecutive message IDs, 0x152C to 0x1531, and
 * builds its Client and Service from the same set.
 */
namespace QECommon
{
    public class BSClassicMacroSelectionProp : ClientBufferProfilePropManaged<STRING, BSClassicMacroSelectionProp>
    {
        protected const ushort GetMsgID = 0x152C;
        protected const ushort SetMsgID = 0x152D;
        protected const ushort NotifyMsgID = 0x152E;
        protected const ushort GetRespMsgID = 0x152F;
        protected const ushort SubscribeMsgID = 0x1530;
        protected const ushort UnsubscribeMsgID = 0x1531;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments follow the base constructor's order, Set before Get and Notify last, not
            /// the order of declaration.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
