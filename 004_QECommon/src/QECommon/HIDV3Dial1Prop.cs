/*
 * Binds a single Byte to six consecutive IDs, 12716 to 12721, the highest in these files; Client
 * and Service share them, and the Service appends 3968.
 */
using System;

namespace QECommon
{
    public class HIDV3Dial1Prop: HIDV3DevInfoRWNUnmanaged<Byte, HIDV3Dial1Prop>
    {
        protected const ushort GetMsgID = 12716;
        protected const ushort SetMsgID = 12717;
        protected const ushort NotifyMsgID = 12718;
        protected const ushort GetRespMsgID = 12719;
        protected const ushort SubscribeMsgID = 12720;
        protected const ushort UnsubscribeMsgID = 12721;
        /// <summary>
        /// The argument order is Set, Get, GetResp, Subscribe, Unsubscribe, Notify, not the numeric
        /// order of the constants.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID)
            { }
        }
        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID,
                3968)
            { }
        }
    }
}
