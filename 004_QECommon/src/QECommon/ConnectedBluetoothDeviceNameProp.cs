/*
 * Declares a property carrying CONNECT_BLUETOOTH_DEVICE_NAME pieces. Client and service share five
 * message ids.
 */
namespace QECommon
{
    public class ConnectedBluetoothDeviceNameProp : HIDV1OperatorRManaged<CONNECT_BLUETOOTH_DEVICE_NAME, ConnectedBluetoothDeviceNameProp>
    {
        protected const ushort GetMsgID = 0x2053;
        protected const ushort NotifyMsgID = 0x2054;
        protected const ushort GetRespMsgID = 0x2055;
        protected const ushort SubscribeMsgID = 0x2056;
        protected const ushort UnsubscribeMsgID = 0x2057;

        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            /// <summary>
            /// Same five ids in the client's order, plus 0xDD, which only the service gives its
            /// base.
            /// </summary>
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 0xDD) { }
        }
    }
}
