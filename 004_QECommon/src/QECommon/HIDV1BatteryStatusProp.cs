/*
 * Declares the five message IDs of the battery status property, carried as a BATTERY_STATUS_DATA
 * value, and binds them to a client and a service built on HIDV1OperatorRNUnmanaged. Client and
 * Service pass the IDs in the same order.
 */
namespace QECommon
{
    /// <summary>
    /// Device Battery Status 属性
    /// </summary>
    public class HIDV1BatteryStatusProp : HIDV1OperatorRNUnmanaged<BATTERY_STATUS_DATA, HIDV1BatteryStatusProp>
    {
        // GET
        protected const ushort GetMsgID = 0x2015;
        // NOTIFY
        protected const ushort NotifyMsgID = 0x2016;
        // GET RESPONSE
        protected const ushort GetRespMsgID = 0x2017;
        // SUBSCRIBE
        protected const ushort SubscribeMsgID = 0x2018;
        // UNSUBSCRIBE
        protected const ushort UnsubscribeMsgID = 0x2019;

        /// <summary>
        /// Passed in Get, GetResp, Subscribe, Unsubscribe, Notify order, which differs from the
        /// declared order.
        /// </summary>
        public class Client : HIDV1OperatorRNUnmanaged<BATTERY_STATUS_DATA, HIDV1BatteryStatusProp>.BaseClient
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
        /// Passes the same five IDs in the same order, followed by two equal byte arguments.
        /// </summary>
        public class Service : HIDV1OperatorRNUnmanaged<BATTERY_STATUS_DATA, HIDV1BatteryStatusProp>.BaseService
        {
            public Service() : 
                base(GetMsgID, 
                    GetRespMsgID, 
                    SubscribeMsgID, 
                    UnsubscribeMsgID, 
                    NotifyMsgID, 
                    0x0B, 
                    0x0B)
            { }
        }
    }
}
