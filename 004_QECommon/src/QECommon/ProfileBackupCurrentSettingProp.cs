/*
 * A PROFILE_PRESET_DATA property with get, reply, subscribe, unsubscribe and notify message ids
 * but no set id, shared by Client and Service.
 */
namespace QECommon
{
    public class ProfileBackupCurrentSettingProp : ClientBufferRPropManaged<PROFILE_PRESET_DATA, ProfileBackupCurrentSettingProp>
    {
        protected const ushort GetMsgID = 0x524A;
        protected const ushort NotifyMsgID = 0x524B;
        protected const ushort GetRespMsgID = 0x524C;
        protected const ushort SubscribeMsgID = 0x524D;
        protected const ushort UnsubscribeMsgID = 0x524E;

        public class Client : BaseClient
        {
            /// <summary>
            /// The base receives 0x524A, 0x524C, 0x524D, 0x524E and then notify's 0x524B, which is
            /// not numeric order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
