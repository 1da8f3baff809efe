/*
 * Gives the CLASSIC_ITEM_CONFIG profile buffer property six consecutive message IDs, 0x150E to
 * 0x1513, and builds its Client and Service from the same set.
 */
namespace QECommon
{
    public class BSClassicPressProp : ClientBufferProfilePropManaged<CLASSIC_ITEM_CONFIG, BSClassicPressProp>
    {
        protected const ushort GetMsgID = 0x150E;
        protected const ushort SetMsgID = 0x150F;
        protected const ushort NotifyMsgID = 0x1510;
        protected const ushort GetRespMsgID = 0x1511;
        protected const ushort SubscribeMsgID = 0x1512;
        protected const ushort UnsubscribeMsgID = 0x1513;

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
