/*
 * Declares a byte property for calibration device readiness. Client and service share five message
 * ids.
 */
namespace QECommon
{
    public class CalibrationDeviceReadyProp : ClientBufferRPropUnmanaged<byte, CalibrationDeviceReadyProp>
    {
        protected const ushort GetMsgID = 0x6701;
        protected const ushort NotifyMsgID = 0x6702;
        protected const ushort GetRespMsgID = 0x6703;
        protected const ushort SubscribeMsgID = 0x6704;
        protected const ushort UnsubscribeMsgID = 0x6705;

        public class Client : BaseClient
        {
            /// <summary>
            /// Ids reach the base as get, get-response, subscribe, unsubscribe, notify, not in
            /// declared order. Service passes them the same way.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
