/*
 * Declares the six message IDs of the Bluetooth state property, carried as a BLUETOOTH_STATE
 * value, and binds them to a client and a service built on HIDV1OperatorRWNUnmanaged. Unlike the
 * single-byte properties, a Set ID is included and is passed first.
 */
namespace QECommon
{
    /// <summary>
    /// Bluetooth State 属性
    /// </summary>
    public class BluetoothStateProp : HIDV1OperatorRWNUnmanaged<BLUETOOTH_STATE, BluetoothStateProp>
    {
        // GET
        protected const ushort GetMsgID = 0x2001;
        // SET
        protected const ushort SetMsgID = 0x2002;
        // NOTIFY
        protected const ushort NotifyMsgID = 0x2003;
        // GET RESPONSE
        protected const ushort GetRespMsgID = 0x2004;
        // SUBSCRIBE
        protected const ushort SubscribeMsgID = 0x2005;
        // UNSUBSCRIBE
        protected const ushort UnsubscribeMsgID = 0x2006;

        /// <summary>
        /// The IDs go in Set, Get, GetResp, Subscribe, Unsubscribe, Notify order, not the declared
        /// order, and Service must match it.
        /// </summary>
        public class Client : HIDV1OperatorRWNUnmanaged<BLUETOOTH_STATE, BluetoothStateProp>.BaseClient
        {
            public Client() : 
                base(SetMsgID, 
                    GetMsgID, 
                    GetRespMsgID, 
                    SubscribeMsgID, 
                    UnsubscribeMsgID, 
                    NotifyMsgID)
            { }
        }

        public class Service : HIDV1OperatorRWNUnmanaged<BLUETOOTH_STATE, BluetoothStateProp>.BaseService
        {
            /// <summary>
            /// Takes the same six IDs as Client in the same order, then three bytes, the first two
            /// of which are equal.
            /// </summary>
            public Service() : 
                base(SetMsgID, 
                    GetMsgID, 
                    GetRespMsgID, 
                    SubscribeMsgID, 
                    UnsubscribeMsgID, 
                    NotifyMsgID, 
                    0x47, 
                    0x47, 
                    0x03)
            { }
        }
    }
}
