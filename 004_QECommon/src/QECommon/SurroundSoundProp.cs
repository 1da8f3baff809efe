/*
 * Declares the six message ids of a SURROUND_SOUND property that can be read, set and notified,
 * and passes them to both the Client and Service bases.
 */
namespace QECommon
{
    public class SurroundSoundProp : HIDV1OperatorRWNUnmanaged<SURROUND_SOUND, SurroundSoundProp>
    {
        protected const ushort GetMsgID = 0x206C;
        protected const ushort SetMsgID = 0x206D;
        protected const ushort NotifyMsgID = 0x206E;
        protected const ushort GetRespMsgID = 0x206F;
        protected const ushort SubscribeMsgID = 0x2070;
        protected const ushort UnsubscribeMsgID = 0x2071;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            /// <summary>
            /// Only Service appends the three trailing byte values. The first six ids match the
            /// Client's in count and order.
            /// </summary>
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 0xD7, 0xD8, 0x25) { }
        }
    }
}
