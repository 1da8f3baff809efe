/*
 * A STRING property with set, get, reply, subscribe, unsubscribe and notify ids, and Client and
 * Service pass the same six.
 */
namespace QECommon
{
    public class RCQRCodeInfoProp : ClientBufferPropManaged<STRING, RCQRCodeInfoProp>
    {
        protected const ushort GetMsgID = 0x430B;
        protected const ushort SetMsgID = 0x430C;
        protected const ushort NotifyMsgID = 0x430D;
        protected const ushort GetRespMsgID = 0x430E;
        protected const ushort SubscribeMsgID = 0x430F;
        protected const ushort UnsubscribeMsgID = 0x4310;

        public class Client : BaseClient
        {
            /// <summary>
            /// Set leads, so the base receives 0x430C, 0x430B, 0x430E, 0x430F, 0x4310, with
            /// notify's 0x430D last.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
