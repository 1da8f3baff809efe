/*
 * Declares the five message ids of a readable bool property. The Client and Service bases receive
 * those ids through identical constructor calls.
 */
namespace QECommon
{
    public class SupportEqualizerProp : ClientBufferRPropUnmanaged<bool, SupportEqualizerProp>
    {
        protected const ushort GetMsgID = 0x102E;
        protected const ushort NotifyMsgID = 0x102F;
        protected const ushort GetRespMsgID = 0x1030;
        protected const ushort SubscribeMsgID = 0x1031;
        protected const ushort UnsubscribeMsgID = 0x1032;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order is Get, GetResp, Subscribe, Unsubscribe, Notify, and Service must keep the
            /// same order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
