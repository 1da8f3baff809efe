/*
 * Gives the CLASSIC_ITEM_CONFIG profile buffer property six consecutive message IDs, 0x1520 to
 * 0x1525, and builds its Client and Service from the same set.
 */
namespace QECommon
{
    public class BSClassicRotateProp : ClientBufferProfilePropManaged<CLASSIC_ITEM_CONFIG, BSClassicRotateProp>
    {
        protected const ushort GetMsgID = 0x1520;
        protected const ushort SetMsgID = 0x1521;
        protected const ushort NotifyMsgID = 0x1522;
        protected const ushort GetRespMsgID = 0x1523;
        protected const ushort SubscribeMsgID = 0x1524;
        protected const ushort UnsubscribeMsgID = 0x1525;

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
