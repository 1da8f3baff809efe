/*
 * Declares a one-byte property on the consecutive IDs 0x1010 to 0x1014, with no Set ID. It uses
 * the Unmanaged base, where the Bluetooth name property uses the Managed one.
 */
namespace QECommon
{
    public class ProductBluetoothStateProp : ClientBufferRPropUnmanaged<byte, ProductBluetoothStateProp>
    {
        protected const ushort GetMsgID = 0x1010;
        protected const ushort NotifyMsgID = 0x1011;
        protected const ushort GetRespMsgID = 0x1012;
        protected const ushort SubscribeMsgID = 0x1013;
        protected const ushort UnsubscribeMsgID = 0x1014;

        public class Client : BaseClient
        {
            /// <summary>
            /// Notify is passed last although it is declared second, and Service uses the same
            /// order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
