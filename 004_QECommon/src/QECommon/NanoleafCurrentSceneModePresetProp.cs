/*
 * Binds a STRING value to the five consecutive message IDs 0x5061 to 0x5065, with no Set ID, and
 * Client and Service pass identical IDs.
 */
namespace QECommon
{
    public class NanoleafCurrentSceneModePresetProp : ClientBufferRPropManaged<STRING, NanoleafCurrentSceneModePresetProp>
    {
        protected const ushort GetMsgID = 0x5061;
        protected const ushort NotifyMsgID = 0x5062;
        protected const ushort GetRespMsgID = 0x5063;
        protected const ushort SubscribeMsgID = 0x5064;
        protected const ushort UnsubscribeMsgID = 0x5065;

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
