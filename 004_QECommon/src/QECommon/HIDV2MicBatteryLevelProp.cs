/*
 * Binds a plain byte to HIDV2OperatorDevInfoRWN through ids 0x303C to 0x3042, which follow the
 * case battery block. Service adds 0x1000 after the seven ids that Client shares.
 */
namespace QECommon
{
    public class HIDV2MicBatteryLevelProp
        : HIDV2OperatorDevInfoRWN<byte, HIDV2MicBatteryLevelProp>
    {
        protected new const ushort CommandMsgID = 0x303C;
        protected new const ushort SetMsgID = 0x303D;
        protected new const ushort GetMsgID = 0x303E;
        protected new const ushort NotifyMsgID = 0x303F;
        protected new const ushort GetRespMsgID = 0x3040;
        protected new const ushort SubscribeMsgID = 0x3041;
        protected new const ushort UnsubscribeMsgID = 0x3042;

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
            /// Same argument order as Client; only the trailing 0x1000 differs between the two
            /// constructors.
            /// </summary>
            public Service()
                : base(CommandMsgID, SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 0x1000)
            {
            }
        }
    }
}
