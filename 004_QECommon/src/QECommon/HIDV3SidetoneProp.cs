
/*
 * Binds a HIDV3_STATUS_LEVEL value to six consecutive IDs, 12626 to 12631; the Service repeats the
 * Client's ordered IDs and appends 35.
 */
namespace QECommon
{
    public class HIDV3SidetoneProp : HIDV3DevInfoRWNUnmanaged<HIDV3_STATUS_LEVEL, HIDV3SidetoneProp>
    {
        protected const ushort GetMsgID = 12626;
        protected const ushort SetMsgID = 12627;
        protected const ushort NotifyMsgID = 12628;
        protected const ushort GetRespMsgID = 12629;
        protected const ushort SubscribeMsgID = 12630;
        protected const ushort UnsubscribeMsgID = 12631;
        /// <summary>
        /// Set leads and Notify trails in the argument list, unlike the constants' numeric order.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 35) { }
        }
    }
}
