/*
 * A STRING property with get, reply, subscribe, unsubscribe and notify ids and no set id, and both
 * nested sides bind the same ids.
 */
namespace QECommon
{
    public class ProfileCurrentPresetProp : ClientBufferRPropManaged<STRING, ProfileCurrentPresetProp>
    {
        protected const ushort GetMsgID = 0x5231;
        protected const ushort NotifyMsgID = 0x5232;
        protected const ushort GetRespMsgID = 0x5233;
        protected const ushort SubscribeMsgID = 0x5234;
        protected const ushort UnsubscribeMsgID = 0x5235;

        public class Client : BaseClient
        {
            /// <summary>
            /// The argument order is get, reply, subscribe, unsubscribe, notify: 0x5231, 0x5233,
            /// 0x5234, 0x5235, 0x5232.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
