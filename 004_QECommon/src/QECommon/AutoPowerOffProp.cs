/*
 * Gives the byte buffer property six consecutive message IDs, 0x103A to 0x103F, and builds its
 * Client and Service from the same set.
 */
namespace QECommon
{
    public class AutoPowerOffProp : ClientBufferPropUnmanaged<byte, AutoPowerOffProp>
    {
        protected const ushort GetMsgID = 0x103A;
        protected const ushort SetMsgID = 0x103B;
        protected const ushort NotifyMsgID = 0x103C;
        protected const ushort GetRespMsgID = 0x103D;
        protected const ushort SubscribeMsgID = 0x103E;
        protected const ushort UnsubscribeMsgID = 0x103F;

        public class Client : BaseClient
        {
            /// <summary>
            /// Set comes first in the argument list, even though GetMsgID is the lowest number.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
