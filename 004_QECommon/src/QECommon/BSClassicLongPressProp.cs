/*
 * Gives the CLASSIC_ITEM_CONFIG profile buffer property six consecutive message IDs, 0x151A to
 * 0x151F, and builds its Client and Service from the same set.
 */
namespace QECommon
{
    public class BSClassicLongPressProp : ClientBufferProfilePropManaged<CLASSIC_ITEM_CONFIG, BSClassicLongPressProp>
    {
        protected const ushort GetMsgID = 0x151A;
        protected const ushort SetMsgID = 0x151B;
        protected const ushort NotifyMsgID = 0x151C;
        protected const ushort GetRespMsgID = 0x151D;
        protected const ushort SubscribeMsgID = 0x151E;
        protected const ushort UnsubscribeMsgID = 0x151F;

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
