/*
 * Declares the five message IDs of the battery-level property, whose value is a single byte, and
 * binds them to a client and a service built on HIDV1OperatorRNUnmanaged. The Client and Service
 * must pass the IDs in the same order.
 */
namespace QECommon
{
    /// <summary>
    /// Battery Level 属性
    /// </summary>
    public class BatteryLevelProp : HIDV1OperatorRNUnmanaged<byte, BatteryLevelProp>
    {
        // GET
        protected const ushort GetMsgID = 0x200b;
        // NOTIFY
        protected const ushort NotifyMsgID = 0x200c;
        // GET RESPONSE
        protected const ushort GetRespMsgID = 0x200d;
        // SUBSCRIBE
        protected const ushort SubscribeMsgID = 0x200e;
        // UNSUBSCRIBE
        protected const ushort UnsubscribeMsgID = 0x200f;

        /// <summary>
        /// The IDs go in Get, GetResp, Subscribe, Unsubscribe, Notify order, which is not the order
        /// they are declared in above.
        /// </summary>
        public class Client : HIDV1OperatorRNUnmanaged<byte, BatteryLevelProp>.BaseClient
        {
            public Client() : 
                base(GetMsgID, 
                    GetRespMsgID, 
                    SubscribeMsgID, 
                    UnsubscribeMsgID, 
                    NotifyMsgID)
            { }
        }

        public class Service : HIDV1OperatorRNUnmanaged<byte, BatteryLevelProp>.BaseService
        {
            /// <summary>
            /// Takes the same five IDs in the same order as Client, followed by two byte arguments.
            /// </summary>
            public Service() : 
                base(GetMsgID, 
                    GetRespMsgID, 
                    SubscribeMsgID, 
                    UnsubscribeMsgID, 
                    NotifyMsgID, 
                    0x49, 
                    0x08)
            { }
        }
    }
}
