/*
 * A list of STRING values with set, get, reply, subscribe, unsubscribe and notify ids, and both
 * nested sides share the same six.
 */
namespace QECommon
{
    public class ProfileRecentlyUsedProp : ClientBufferListPropManaged<STRING, ProfileRecentlyUsedProp>
    {
        protected const ushort GetMsgID = 0x5279;
        protected const ushort SetMsgID = 0x527A;
        protected const ushort NotifyMsgID = 0x527B;
        protected const ushort GetRespMsgID = 0x527C;
        protected const ushort SubscribeMsgID = 0x527D;
        protected const ushort UnsubscribeMsgID = 0x527E;

        public class Client : BaseClient
        {
            /// <summary>
            /// Set leads, so the base receives 0x527A, 0x5279, 0x527C, 0x527D, 0x527E and then
            /// notify's 0x527B.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
