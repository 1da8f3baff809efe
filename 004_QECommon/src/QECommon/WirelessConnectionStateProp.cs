/*
 * Declares the six message ids of a settable byte property and hands them, in one fixed order, to
 * both the Client and Service bases.
 */
namespace QECommon
{
    public class WirelessConnectionStateProp : ClientBufferPropUnmanaged<byte, WirelessConnectionStateProp>
    {
        protected const ushort GetMsgID = 0x1034;
        protected const ushort SetMsgID = 0x1035;
        protected const ushort NotifyMsgID = 0x1036;
        protected const ushort GetRespMsgID = 0x1037;
        protected const ushort SubscribeMsgID = 0x1038;
        protected const ushort UnsubscribeMsgID = 0x1039;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order is Set, Get, GetResp, Subscribe, Unsubscribe, Notify, and Service must
            /// keep this same order.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
