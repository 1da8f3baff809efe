/*
 * Declares a list property of CARD_INFO that also takes a set message. Client and service share
 * six message ids.
 */
namespace QECommon
{
    public class CardLayoutOrderListProp : ClientBufferListPropManaged<CARD_INFO, CardLayoutOrderListProp>
    {
        protected const ushort GetMsgID = 0x5256;
        protected const ushort SetMsgID = 0x5257;
        protected const ushort NotifyMsgID = 0x5258;
        protected const ushort GetRespMsgID = 0x5259;
        protected const ushort SubscribeMsgID = 0x525A;
        protected const ushort UnsubscribeMsgID = 0x525B;

        public class Client : BaseClient
        {
            /// <summary>
            /// The set id 0x5257 goes first, then get, get-response, subscribe, unsubscribe, and
            /// notify 0x5258 last. Service repeats this order.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
