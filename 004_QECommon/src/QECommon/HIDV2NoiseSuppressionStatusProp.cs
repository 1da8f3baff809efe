/*
 * Binds HIDV2_NOISE_SUPPRESSION_STATUS to HIDV2OperatorDevInfoRWN through ids 0x3043 to 0x3049,
 * which follow the mic battery block and come just before factory reset's 0x304A. Service adds
 * 0x1100 after the seven ids that Client shares.
 */
namespace QECommon
{
    public class HIDV2NoiseSuppressionStatusProp
        : HIDV2OperatorDevInfoRWN<HIDV2_NOISE_SUPPRESSION_STATUS, HIDV2NoiseSuppressionStatusProp>
    {
        protected new const ushort CommandMsgID = 0x3043;
        protected new const ushort SetMsgID = 0x3044;
        protected new const ushort GetMsgID = 0x3045;
        /// <summary>
        /// Declared fourth, but both constructors pass it last, after the unsubscribe id.
        /// </summary>
        protected new const ushort NotifyMsgID = 0x3046;
        protected new const ushort GetRespMsgID = 0x3047;
        protected new const ushort SubscribeMsgID = 0x3048;
        protected new const ushort UnsubscribeMsgID = 0x3049;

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
                : base(CommandMsgID, SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 0x1100)
            {
            }
        }
    }
}
