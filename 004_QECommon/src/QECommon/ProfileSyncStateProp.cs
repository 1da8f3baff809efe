/*
 * A PROFILE_SYNC_STATE property with set, get, reply, subscribe, unsubscribe and notify ids, and
 * both nested sides share them.
 */
namespace QECommon
{
    public class ProfileSyncStateProp : ClientBufferPropManaged<PROFILE_SYNC_STATE, ProfileSyncStateProp>
    {
        protected const ushort GetMsgID = 0x526D;
        protected const ushort SetMsgID = 0x526E;
        protected const ushort NotifyMsgID = 0x526F;
        protected const ushort GetRespMsgID = 0x5270;
        protected const ushort SubscribeMsgID = 0x5271;
        protected const ushort UnsubscribeMsgID = 0x5272;

        public class Client : BaseClient
        {
            /// <summary>
            /// Set comes first, so the base receives 0x526E, 0x526D, 0x5270, 0x5271, 0x5272, with
            /// notify's 0x526F last.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
