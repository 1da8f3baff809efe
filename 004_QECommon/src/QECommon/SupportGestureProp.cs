/*
 * Declares the five message ids of a readable bool property. The Client and Service bases receive
 * those ids through identical constructor calls.
 */
namespace QECommon
{
    public class SupportGestureProp : ClientBufferRPropUnmanaged<bool, SupportGestureProp>
    {
        protected const ushort GetMsgID = 0x1029;
        protected const ushort NotifyMsgID = 0x102A;
        protected const ushort GetRespMsgID = 0x102B;
        protected const ushort SubscribeMsgID = 0x102C;
        protected const ushort UnsubscribeMsgID = 0x102D;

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
