/*
 * Declares a property carrying an AUDIO_DEVICE_PATH for chat render. Client and service share five
 * message ids.
 */
namespace QECommon
{
    public class ChatRenderDeviceProp : ClientBufferRPropManaged<AUDIO_DEVICE_PATH, ChatRenderDeviceProp>
    {
        protected const ushort GetMsgID = 0x5506;
        protected const ushort NotifyMsgID = 0x5507;
        protected const ushort GetRespMsgID = 0x5508;
        protected const ushort SubscribeMsgID = 0x5509;
        protected const ushort UnsubscribeMsgID = 0x550A;

        public class Client : BaseClient
        {
            /// <summary>
            /// Order given to the base: get 0x5506, get-response 0x5508, subscribe 0x5509,
            /// unsubscribe 0x550A, then notify 0x5507.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
