/*
 * Declares the six message ids of a settable byte property and hands them, in one fixed order, to
 * both the Client and Service bases.
 */
namespace QECommon
{
    public class VUMeterStateFistSwitchProp : ClientBufferPropUnmanaged<byte, VUMeterStateFistSwitchProp>
    {
        protected const ushort GetMsgID = 0x5608;
        protected const ushort SetMsgID = 0x5609;
        protected const ushort NotifyMsgID = 0x560A;
        protected const ushort GetRespMsgID = 0x560B;
        protected const ushort SubscribeMsgID = 0x560C;
        protected const ushort UnsubscribeMsgID = 0x560D;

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
