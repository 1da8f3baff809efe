/*
 * A PROFILE_SELECTION_TYPE property with set, get, reply, subscribe, unsubscribe and notify ids,
 * and Client and Service pass the same six.
 */
namespace QECommon
{
    public class ProfileSelectionTypeProp : ClientBufferPropManaged<PROFILE_SELECTION_TYPE, ProfileSelectionTypeProp>
    {
        protected const ushort GetMsgID = 0x5273;
        protected const ushort SetMsgID = 0x5274;
        protected const ushort NotifyMsgID = 0x5275;
        protected const ushort GetRespMsgID = 0x5276;
        protected const ushort SubscribeMsgID = 0x5277;
        protected const ushort UnsubscribeMsgID = 0x5278;

        public class Client : BaseClient
        {
            /// <summary>
            /// Set comes first, so the base receives 0x5274, 0x5273, 0x5276, 0x5277, 0x5278, with
            /// notify's 0x5275 last.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
