/*
 * Gives the byte profile buffer property six consecutive message IDs, 0x153D to 0x1542, and builds
 * its Client and Service from the same set.
 */
namespace QECommon
{
    public class BSIsClassicFirstProp : ClientBufferProfilePropUnmanaged<byte, BSIsClassicFirstProp>
    {
        protected const ushort GetMsgID = 0x153D;
        protected const ushort SetMsgID = 0x153E;
        protected const ushort NotifyMsgID = 0x153F;
        protected const ushort GetRespMsgID = 0x1540;
        protected const ushort SubscribeMsgID = 0x1541;
        protected const ushort UnsubscribeMsgID = 0x1542;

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
