/*
 * Binds HIDV2_SOUND_EFFECT to HIDV2OperatorDevInfoRWN through ids 0x3020 to 0x3026, the lowest of
 * the HID V2 blocks shown here. Client passes the seven ids to its base, and Service passes them
 * plus 0x0C00.
 */
namespace QECommon
{
    public class HIDV2SoundEffectProp
        : HIDV2OperatorDevInfoRWN<HIDV2_SOUND_EFFECT, HIDV2SoundEffectProp>
    {
        /// <summary>
        /// The new constants hide any inherited members of the same names within this class, and
        /// each one sits just before the LED brightness block at 0x3027.
        /// </summary>
        protected new const ushort CommandMsgID = 0x3020;
        protected new const ushort SetMsgID = 0x3021;
        protected new const ushort GetMsgID = 0x3022;
        protected new const ushort NotifyMsgID = 0x3023;
        protected new const ushort GetRespMsgID = 0x3024;
        protected new const ushort SubscribeMsgID = 0x3025;
        protected new const ushort UnsubscribeMsgID = 0x3026;

        public class Client : BaseClient
        {
            public Client()
                : base(CommandMsgID, SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
            {
            }
        }
        public class Service : BaseService
        {
            public Service()
                : base(CommandMsgID, SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 0x0C00)
            {
            }
        }
    }
}
