/*
 * Binds BS_PROVIDERS to the five consecutive message IDs 0x70A0 to 0x70A4, with no Set ID declared
 * or passed; Client and Service pass identical IDs.
 */
namespace QECommon
{
    public class OverlayBSProvidersProp : ClientBufferRPropManaged<BS_PROVIDERS, OverlayBSProvidersProp>
    {
        protected const ushort GetMsgID = 0x70A0;
        protected const ushort NotifyMsgID = 0x70A1;
        protected const ushort GetRespMsgID = 0x70A2;
        protected const ushort SubscribeMsgID = 0x70A3;
        protected const ushort UnsubscribeMsgID = 0x70A4;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order is Get, GetResp, Subscribe, Unsubscribe, Notify, although Notify is
            /// declared before GetResp.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
