/*
 * Binds HIDV2_LED_BRIGHTNESS to HIDV2OperatorDevInfoRWN through ids 0x3027 to 0x302D, placed
 * between the sound effect and mic voice blocks. Service adds 0x0D00 after the seven ids that
 * Client also passes.
 */
namespace QECommon
{
    public class HIDV2LedBrightnessProp
        : HIDV2OperatorDevInfoRWN<HIDV2_LED_BRIGHTNESS, HIDV2LedBrightnessProp>
    {
        protected new const ushort CommandMsgID = 0x3027;
        protected new const ushort SetMsgID = 0x3028;
        protected new const ushort GetMsgID = 0x3029;
        protected new const ushort NotifyMsgID = 0x302A;
        protected new const ushort GetRespMsgID = 0x302B;
        protected new const ushort SubscribeMsgID = 0x302C;
        protected new const ushort UnsubscribeMsgID = 0x302D;

        public class Client : BaseClient
        {
            /// <summary>
            /// The ids are passed as command, set, get, get response, subscribe, unsubscribe,
            /// notify, so NotifyMsgID goes last even though it is declared fourth.
            /// </summary>
            public Client()
                : base(CommandMsgID, SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
            {
            }
        }
        public class Service : BaseService
        {
            public Service()
                : base(CommandMsgID, SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 0x0D00)
            {
            }
        }
    }
}
