/*
 * Gives the CONTROL_MODE profile buffer property six consecutive message IDs, 0x1508 to 0x150D,
 * and builds its Client and Service from the same set.
 */
namespace QECommon
{
    public class BSControlModeProp : ClientBufferProfilePropManaged<CONTROL_MODE, BSControlModeProp>
    {
        protected const ushort GetMsgID = 0x1508;
        protected const ushort SetMsgID = 0x1509;
        protected const ushort NotifyMsgID = 0x150A;
        protected const ushort GetRespMsgID = 0x150B;
        protected const ushort SubscribeMsgID = 0x150C;
        protected const ushort UnsubscribeMsgID = 0x150D;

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
