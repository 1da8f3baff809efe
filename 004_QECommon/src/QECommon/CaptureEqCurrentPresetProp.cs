/*
 * Declares a property carrying a STRING for the capture equalizer's current preset. Client and
 * service share five message ids.
 */
namespace QECommon
{
    public class CaptureEqCurrentPresetProp : ClientBufferRPropManaged<STRING, CaptureEqCurrentPresetProp>
    {
        protected const ushort GetMsgID = 0x5211;
        protected const ushort NotifyMsgID = 0x5212;
        protected const ushort GetRespMsgID = 0x5213;
        protected const ushort SubscribeMsgID = 0x5214;
        protected const ushort UnsubscribeMsgID = 0x5215;

        public class Client : BaseClient
        {
            /// <summary>
            /// Ids reach the base as get, get-response, subscribe, unsubscribe, notify. Service
            /// passes them the same way.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
