/*
 * Declares the five message IDs of the earbud partner connect status, a single byte, and binds
 * them to a client and a service built on HIDV1OperatorRNUnmanaged. Both sides pass the IDs in
 * matching order.
 */
namespace QECommon
{
    public class EarbudPartnerConnectStatusProp : HIDV1OperatorRNUnmanaged<byte, EarbudPartnerConnectStatusProp>
    {
        // GET
        protected const ushort GetMsgID = 0x201a;
        // NOTIFY
        protected const ushort NotifyMsgID = 0x201b;
        // GET RESPONSE
        protected const ushort GetRespMsgID = 0x201c;
        // SUBSCRIBE
        protected const ushort SubscribeMsgID = 0x201d;
        // UNSUBSCRIBE
        protected const ushort UnsubscribeMsgID = 0x201e;

        /// <summary>
        /// The order is Get, GetResp, Subscribe, Unsubscribe, Notify, not the declared order.
        /// </summary>
        public class Client : HIDV1OperatorRNUnmanaged<byte, EarbudPartnerConnectStatusProp>.BaseClient
        {
            public Client() : 
                base(GetMsgID, 
                    GetRespMsgID, 
                    SubscribeMsgID, 
                    UnsubscribeMsgID, 
                    NotifyMsgID)
            { }
        }

        /// <summary>
        /// Passes the same IDs as Client, then two equal byte arguments.
        /// </summary>
        public class Service : HIDV1OperatorRNUnmanaged<byte, EarbudPartnerConnectStatusProp>.BaseService
        {
            public Service() : 
                base(GetMsgID, 
                    GetRespMsgID, 
                    SubscribeMsgID, 
                    UnsubscribeMsgID, 
                    NotifyMsgID, 
                    0x14, 
                    0x14)
            { }
        }
    }
}
