/*
 * Declares a second property carrying a CALIBRATION_DEVICE_INFO device pair. It uses its own five
 * ids, 0x670B to 0x670F, right after those of the ready property.
 */
namespace QECommon
{
    public class CalibrationAudioDeviceUnreadyProp : ClientBufferRPropManaged<CALIBRATION_DEVICE_INFO, CalibrationAudioDeviceUnreadyProp>
    {
        protected const ushort GetMsgID = 0x670B;
        protected const ushort NotifyMsgID = 0x670C;
        protected const ushort GetRespMsgID = 0x670D;
        protected const ushort SubscribeMsgID = 0x670E;
        protected const ushort UnsubscribeMsgID = 0x670F;

        public class Client : BaseClient
        {
            /// <summary>
            /// The notify id 0x670C goes last in the base call, after get, get-response, subscribe
            /// and unsubscribe. Service matches this order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
