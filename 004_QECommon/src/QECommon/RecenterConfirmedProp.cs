/*
 * RecenterConfirmedProp is typed on int and defines six consecutive message ids, 0x512B to 0x5130,
 * which its Client and Service both hand to their bases.
 */
namespace QECommon
{
    public class RecenterConfirmedProp : ClientBufferProfilePropUnmanaged<int, RecenterConfirmedProp>
    {
        protected const ushort GetMsgID = 0x512B;
        protected const ushort SetMsgID = 0x512C;
        protected const ushort NotifyMsgID = 0x512D;
        protected const ushort GetRespMsgID = 0x512E;
        protected const ushort SubscribeMsgID = 0x512F;
        protected const ushort UnsubscribeMsgID = 0x5130;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments run Set, Get, GetResp, Subscribe, Unsubscribe, Notify, which is not the
            /// declaration order. Service passes the same order.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
