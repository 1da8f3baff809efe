/*
 * Binds a STRING value to the five consecutive message IDs 0x5066 to 0x506A, with no Set ID
 * declared or passed; Client and Service pass identical IDs.
 */
namespace QECommon
{
    public class NanoleafCurrentAudioReactiveModePresetProp : ClientBufferRPropManaged<STRING, NanoleafCurrentAudioReactiveModePresetProp>
    {
        protected const ushort GetMsgID = 0x5066;
        protected const ushort NotifyMsgID = 0x5067;
        protected const ushort GetRespMsgID = 0x5068;
        protected const ushort SubscribeMsgID = 0x5069;
        protected const ushort UnsubscribeMsgID = 0x506A;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order is Get, GetResp, Subscribe, Unsubscribe, Notify, although Notify is
            /// declared before GetResp; keep it when editing.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
