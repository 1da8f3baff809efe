/*
 * Gives the byte profile buffer property six consecutive message IDs, 0x1543 to 0x1548, and builds
 * its Client and Service from the same set.
 */
namespace QECommon
{
    public class BSIsRadialFirstProp : ClientBufferProfilePropUnmanaged<byte, BSIsRadialFirstProp>
    {
        protected const ushort GetMsgID = 0x1543;
        protected const ushort SetMsgID = 0x1544;
        protected const ushort NotifyMsgID = 0x1545;
        protected const ushort GetRespMsgID = 0x1546;
        protected const ushort SubscribeMsgID = 0x1547;
        protected const ushort UnsubscribeMsgID = 0x1548;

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
