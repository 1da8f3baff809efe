/*
 * Gives the ANC_STATE buffer property six consecutive message IDs, 0x501A to 0x501F, and builds
 * its Client and Service from the same set.
 */
namespace QECommon
{
    public class ANCStateProp : ClientBufferPropUnmanaged<ANC_STATE, ANCStateProp>
    {
        protected const ushort GetMsgID = 0x501A;
        protected const ushort SetMsgID = 0x501B;
        protected const ushort NotifyMsgID = 0x501C;
        protected const ushort GetRespMsgID = 0x501D;
        protected const ushort SubscribeMsgID = 0x501E;
        protected const ushort UnsubscribeMsgID = 0x501F;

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
