/*
 * Gives the byte profile buffer property six consecutive message IDs, 0x1549 to 0x154E, and builds
 * its Client and Service from the same set.
 */
namespace QECommon
{
    public class BSIsMacroFirstProp : ClientBufferProfilePropUnmanaged<byte, BSIsMacroFirstProp>
    {
        protected const ushort GetMsgID = 0x1549;
        protected const ushort SetMsgID = 0x154A;
        protected const ushort NotifyMsgID = 0x154B;
        protected const ushort GetRespMsgID = 0x154C;
        protected const ushort SubscribeMsgID = 0x154D;
        protected const ushort UnsubscribeMsgID = 0x154E;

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
