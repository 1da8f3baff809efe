/*
 * Declares the six message ids of a settable VUMETER_STATE property and hands them, in one fixed
 * order, to both the Client and Service bases.
 */
namespace QECommon
{
    public class VUMeterStateProp : ClientBufferPropUnmanaged<VUMETER_STATE, VUMeterStateProp>
    {
        protected const ushort GetMsgID = 0x5602;
        protected const ushort SetMsgID = 0x5603;
        protected const ushort NotifyMsgID = 0x5604;
        protected const ushort GetRespMsgID = 0x5605;
        protected const ushort SubscribeMsgID = 0x5606;
        protected const ushort UnsubscribeMsgID = 0x5607;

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
