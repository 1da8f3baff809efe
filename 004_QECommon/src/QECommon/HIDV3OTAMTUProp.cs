/*
 * Binds a UInt16 to five IDs, 12692 to 12696, with no set ID; Client and Service share them, and
 * the Service appends 2818.
 */
using System;

namespace QECommon
{
    public class HIDV3OTAMTUProp : HIDV3DevInfoRNUnmanaged<UInt16, HIDV3OTAMTUProp>
    {
        protected const ushort GetMsgID = 12692;
        protected const ushort NotifyMsgID = 12693;
        protected const ushort GetRespMsgID = 12694;
        protected const ushort SubscribeMsgID = 12695;
        protected const ushort UnsubscribeMsgID = 12696;
        /// <summary>
        /// Notify (12693) goes last, after Get, GetResp, Subscribe and Unsubscribe.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 2818) { }
        }
    }
}
