/*
 * Declares a property carrying an AUDIO_DEVICE_PATH for chat capture. Client and service share
 * five message ids.
 */
namespace QECommon
{
    public class ChatCaptureDeviceProp : ClientBufferRPropManaged<AUDIO_DEVICE_PATH, ChatCaptureDeviceProp>
    {
        protected const ushort GetMsgID = 0x5501;
        protected const ushort NotifyMsgID = 0x5502;
        protected const ushort GetRespMsgID = 0x5503;
        protected const ushort SubscribeMsgID = 0x5504;
        protected const ushort UnsubscribeMsgID = 0x5505;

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
