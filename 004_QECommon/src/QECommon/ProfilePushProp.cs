/*
 * A STRING property with a set id besides get, reply, subscribe, unsubscribe and notify, and
 * Client and Service pass identical lists.
 */
namespace QECommon
{
    public class ProfilePushProp : ClientBufferPropManaged<STRING, ProfilePushProp>
    {
        protected const ushort GetMsgID = 0x5281;
        protected const ushort SetMsgID = 0x5282;
        protected const ushort NotifyMsgID = 0x5283;
        protected const ushort GetRespMsgID = 0x5284;
        protected const ushort SubscribeMsgID = 0x5285;
        protected const ushort UnsubscribeMsgID = 0x5286;

        public class Client : BaseClient
        {
            /// <summary>
            /// Set leads the arguments, so the base receives 0x5282, 0x5281, 0x5284, 0x5285, 0x5286
            /// and then notify's 0x5283.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
