/*
 * A boolean property with set, get, reply, subscribe, unsubscribe and notify ids, and Client and
 * Service pass an identical list.
 */
namespace QECommon
{
    public class ProfileSyncEnableProp : ClientBufferPropUnmanaged<bool, ProfileSyncEnableProp>
    {
        protected const ushort GetMsgID = 0x5261;
        protected const ushort SetMsgID = 0x5262;
        protected const ushort NotifyMsgID = 0x5263;
        protected const ushort GetRespMsgID = 0x5264;
        protected const ushort SubscribeMsgID = 0x5265;
        protected const ushort UnsubscribeMsgID = 0x5266;

        public class Client : BaseClient
        {
            /// <summary>
            /// Set comes first, so the base receives 0x5262, 0x5261, 0x5264, 0x5265, 0x5266, with
            /// notify's 0x5263 last.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
