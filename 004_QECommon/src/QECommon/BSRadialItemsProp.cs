/*
 * Gives the RADIAL_ITEMS profile buffer property six consecutive message IDs, 0x1532 to 0x1537,
 * and builds its Client and Service from the same set.
 */
namespace QECommon
{
    public class BSRadialItemsProp : ClientBufferProfilePropManaged<RADIAL_ITEMS, BSRadialItemsProp>
    {
        protected const ushort GetMsgID = 0x1532;
        protected const ushort SetMsgID = 0x1533;
        protected const ushort NotifyMsgID = 0x1534;
        protected const ushort GetRespMsgID = 0x1535;
        protected const ushort SubscribeMsgID = 0x1536;
        protected const ushort UnsubscribeMsgID = 0x1537;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments follow the base constructor's order, Set first and Notify last, not the
            /// order of declaration.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
