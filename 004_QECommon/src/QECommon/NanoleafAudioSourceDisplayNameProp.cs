/*
 * Binds a STRING value to the five consecutive message IDs 0x507C to 0x5080, with no Set ID
 * declared or passed; Client and Service pass identical IDs.
 */
namespace QECommon
{
    public class NanoleafAudioSourceDisplayNameProp : ClientBufferRPropManaged<STRING, NanoleafAudioSourceDisplayNameProp>
    {
        protected const ushort GetMsgID = 0x507C;
        protected const ushort NotifyMsgID = 0x507D;
        protected const ushort GetRespMsgID = 0x507E;
        protected const ushort SubscribeMsgID = 0x507F;
        protected const ushort UnsubscribeMsgID = 0x5080;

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
