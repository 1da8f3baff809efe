/*
 * A list of PROFILE_PRESET_DATA with get, reply, subscribe, unsubscribe and notify ids but no set
 * id, and Client and Service bind them alike.
 */
namespace QECommon
{
    public class ProfilePresetsProp : ClientBufferListRPropManaged<PROFILE_PRESET_DATA, ProfilePresetsProp>
    {
        protected const ushort GetMsgID = 0x5237;
        protected const ushort NotifyMsgID = 0x5238;
        protected const ushort GetRespMsgID = 0x5239;
        protected const ushort SubscribeMsgID = 0x523A;
        protected const ushort UnsubscribeMsgID = 0x523B;

        public class Client : BaseClient
        {
            /// <summary>
            /// The base receives 0x5237, 0x5239, 0x523A, 0x523B and then notify's 0x5238, in role
            /// order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
