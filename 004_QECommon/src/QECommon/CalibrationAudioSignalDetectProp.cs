/*
 * Declares a byte property for calibration audio signal detection. Client and service share five
 * message ids.
 */
namespace QECommon
{
    public class CalibrationAudioSignalDetectProp : ClientBufferRPropUnmanaged<byte, CalibrationAudioSignalDetectProp>
    {
        protected const ushort GetMsgID = 0x6710;
        protected const ushort NotifyMsgID = 0x6711;
        protected const ushort GetRespMsgID = 0x6712;
        protected const ushort SubscribeMsgID = 0x6713;
        protected const ushort UnsubscribeMsgID = 0x6714;

        public class Client : BaseClient
        {
            /// <summary>
            /// Order given to the base: get 0x6710, get-response 0x6712, subscribe 0x6713,
            /// unsubscribe 0x6714, then notify 0x6711. Service uses the same order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
