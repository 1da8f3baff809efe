/*
 * Binds a byte command to HIDV2CommandWN using ids 0x304A to 0x304D, which directly follow the
 * noise suppression block; it has no set or get ids.
 */
namespace QECommon
{
    public class HIDV2FactoryResetProp : HIDV2CommandWN<byte, HIDV2FactoryResetProp>
    {
        protected const ushort CommandMsgID = 0x304A;
        protected const ushort NotifyMsgID = 0x304B;
        protected const ushort SubscribeMsgID = 0x304C;
        protected const ushort UnsubscribeMsgID = 0x304D;

        public class Client : BaseClient
        {
            public Client() : base(CommandMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            /// <summary>
            /// Service puts 0x07 right after the command id, while Client passes only the four ids.
            /// </summary>
            public Service() : base(CommandMsgID, 0x07, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
