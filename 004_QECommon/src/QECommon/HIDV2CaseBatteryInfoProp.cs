/*
 * Binds HIDV2_CASE_BATTERY_INFO to HIDV2OperatorDevInfoRWN through seven consecutive message ids,
 * 0x3035 to 0x303B, which sit between the mic voice block and the mic battery block. Client passes
 * the seven ids to its base, and Service passes the same seven plus 0x0F00.
 */
namespace QECommon
{
    public class HIDV2CaseBatteryInfoProp
        : HIDV2OperatorDevInfoRWN<HIDV2_CASE_BATTERY_INFO, HIDV2CaseBatteryInfoProp>
    {
        /// <summary>
        /// Each new constant hides any inherited member of the same name within this class;
        /// changing one id here must not collide with a neighbouring feature's range.
        /// </summary>
        protected new const ushort CommandMsgID = 0x3035;
        protected new const ushort SetMsgID = 0x3036;
        protected new const ushort GetMsgID = 0x3037;
        protected new const ushort NotifyMsgID = 0x3038;
        protected new const ushort GetRespMsgID = 0x3039;
        protected new const ushort SubscribeMsgID = 0x303A;
        protected new const ushort UnsubscribeMsgID = 0x303B;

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
                : base(CommandMsgID, SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 0x0F00)
            {
            }
        }
    }
}
