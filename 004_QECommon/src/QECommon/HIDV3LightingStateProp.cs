
/*
 * Binds a HIDV3_STATE value to six consecutive IDs, 12700 to 12705, directly after the FOTA
 * command IDs; Client and Service share them, and the Service appends 3328.
 */
namespace QECommon
{
    public class HIDV3LightingStateProp : HIDV3DevInfoRWNUnmanaged<HIDV3_STATE, HIDV3LightingStateProp>
    {
        protected const ushort GetMsgID = 12700;
        protected const ushort SetMsgID = 12701;
        protected const ushort NotifyMsgID = 12702;
        protected const ushort GetRespMsgID = 12703;
        protected const ushort SubscribeMsgID = 12704;
        protected const ushort UnsubscribeMsgID = 12705;

        /// <summary>
        /// Set is passed first and Notify last, unlike the constants' Get, Set, Notify numbering.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID,
                3328)
            {
            }
        }
    }
}
