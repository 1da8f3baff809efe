/*
 * Declares the property carrying a CALIBRATION_DEVICE_INFO device pair. Its client and service are
 * built on the same five message ids.
 */
namespace QECommon
{
    public class CalibrationAudioDeviceReadyProp : ClientBufferRPropManaged<CALIBRATION_DEVICE_INFO, CalibrationAudioDeviceReadyProp>
    {
        protected const ushort GetMsgID = 0x6706;
        protected const ushort NotifyMsgID = 0x6707;
        protected const ushort GetRespMsgID = 0x6708;
        protected const ushort SubscribeMsgID = 0x6709;
        protected const ushort UnsubscribeMsgID = 0x670A;

        public class Client : BaseClient
        {
            /// <summary>
            /// Passed as get, get-response, subscribe, unsubscribe, notify: 0x6706, 0x6708, 0x6709,
            /// 0x670A, 0x6707. Service repeats this order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
