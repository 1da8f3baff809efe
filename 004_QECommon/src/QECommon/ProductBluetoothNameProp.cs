/*
 * Declares a STRING property on the consecutive IDs 0x1015 to 0x1019, without a Set ID, right
 * after ProductBluetoothStateProp's 0x1010 to 0x1014 block.
 */
namespace QECommon
{
    public class ProductBluetoothNameProp : ClientBufferRPropManaged<STRING, ProductBluetoothNameProp>
    {
        protected const ushort GetMsgID = 0x1015;
        protected const ushort NotifyMsgID = 0x1016;
        protected const ushort GetRespMsgID = 0x1017;
        protected const ushort SubscribeMsgID = 0x1018;
        protected const ushort UnsubscribeMsgID = 0x1019;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order Get, GetResp, Subscribe, Unsubscribe, Notify must match Service.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
