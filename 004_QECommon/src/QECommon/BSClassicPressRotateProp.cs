/*
 * Gives the CLASSIC_ITEM_CONFIG profile buffer property six consecutive message IDs, 0x1526 to
 * 0x152B, and builds its Client and Service from the same set.
 */
namespace QECommon
{
    public class BSClassicPressRotateProp : ClientBufferProfilePropManaged<CLASSIC_ITEM_CONFIG, BSClassicPressRotateProp>
    {
        protected const ushort GetMsgID = 0x1526;
        protected const ushort SetMsgID = 0x1527;
        protected const ushort NotifyMsgID = 0x1528;
        protected const ushort GetRespMsgID = 0x1529;
        protected const ushort SubscribeMsgID = 0x152A;
        protected const ushort UnsubscribeMsgID = 0x152B;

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
