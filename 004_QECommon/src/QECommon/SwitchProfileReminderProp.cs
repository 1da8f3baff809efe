/*
 * Declares the six message ids of a settable SWITCH_PROFILE_REMINDER property and gives them, in
 * one fixed order, to both the Client and Service bases.
 */
namespace QECommon
{
    public class SwitchProfileReminderProp : ClientBufferPropManaged<SWITCH_PROFILE_REMINDER, SwitchProfileReminderProp>
    {
        protected const ushort GetMsgID = 0x5267;
        protected const ushort SetMsgID = 0x5268;
        protected const ushort NotifyMsgID = 0x5269;
        protected const ushort GetRespMsgID = 0x526A;
        protected const ushort SubscribeMsgID = 0x526B;
        protected const ushort UnsubscribeMsgID = 0x526C;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order is Set, Get, GetResp, Subscribe, Unsubscribe, Notify, and Service must
            /// keep this same order.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
