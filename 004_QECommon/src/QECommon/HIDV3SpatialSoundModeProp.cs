
/*
 * Binds a HIDV3_SPATIAL_SOUND_MODE value to six consecutive IDs, 12620 to 12625; Client and
 * Service pass them identically, and the Service appends 33.
 */
namespace QECommon
{
    public class HIDV3SpatialSoundModeProp : HIDV3DevInfoRWNUnmanaged<HIDV3_SPATIAL_SOUND_MODE, HIDV3SpatialSoundModeProp>
    {
        protected const ushort GetMsgID = 12620;
        protected const ushort SetMsgID = 12621;
        protected const ushort NotifyMsgID = 12622;
        protected const ushort GetRespMsgID = 12623;
        protected const ushort SubscribeMsgID = 12624;
        protected const ushort UnsubscribeMsgID = 12625;
        /// <summary>
        /// The argument order is Set, Get, GetResp, Subscribe, Unsubscribe, Notify, not the numeric
        /// order.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 33) { }
        }
    }
}
