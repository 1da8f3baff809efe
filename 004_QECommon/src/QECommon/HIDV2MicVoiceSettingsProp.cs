/*
 * Binds HIDV2_MIC_VOICE_SETTINGS to HIDV2OperatorDevInfoRWN through ids 0x302E to 0x3034, placed
 * between the LED brightness and case battery blocks. Client and Service pass the same seven ids,
 * and Service adds 0x0E00.
 */
namespace QECommon
{
    public class HIDV2MicVoiceSettingsProp
        : HIDV2OperatorDevInfoRWN<HIDV2_MIC_VOICE_SETTINGS, HIDV2MicVoiceSettingsProp>
    {
        protected new const ushort CommandMsgID = 0x302E;
        protected new const ushort SetMsgID = 0x302F;
        protected new const ushort GetMsgID = 0x3030;
        protected new const ushort NotifyMsgID = 0x3031;
        protected new const ushort GetRespMsgID = 0x3032;
        protected new const ushort SubscribeMsgID = 0x3033;
        protected new const ushort UnsubscribeMsgID = 0x3034;

        public class Client : BaseClient
        {
            public Client()
                : base(CommandMsgID, SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
            {
            }
        }
        public class Service : BaseService
        {
            /// <summary>
            /// The order is command, set, get, get response, subscribe, unsubscribe, notify, which
            /// differs from the declaration order above.
            /// </summary>
            public Service()
                : base(CommandMsgID, SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 0x0E00)
            {
            }
        }
    }
}
