/*
 * Gives the byte buffer property six consecutive message IDs, 0x7302 to 0x7307, and builds its
 * Client and Service from the same set.
 */
namespace QECommon
{
    public class AlwaysShowLightingCardProp : ClientBufferPropUnmanaged<byte, AlwaysShowLightingCardProp>
    {
        protected const ushort GetMsgID = 0x7302;
        protected const ushort SetMsgID = 0x7303;
        protected const ushort NotifyMsgID = 0x7304;
        protected const ushort GetRespMsgID = 0x7305;
        protected const ushort SubscribeMsgID = 0x7306;
        protected const ushort UnsubscribeMsgID = 0x7307;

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
