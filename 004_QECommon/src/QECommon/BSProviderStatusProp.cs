/*
 * Gives the BS_PROVIDERS buffer property five consecutive message IDs, 0x1538 to 0x153C, with no
 * set message, and builds its Client and Service from the same set.
 */
namespace QECommon
{
    public class BSProviderStatusProp : ClientBufferRPropManaged<BS_PROVIDERS, BSProviderStatusProp>
    {
        protected const ushort GetMsgID = 0x1538;
        protected const ushort NotifyMsgID = 0x1539;
        protected const ushort GetRespMsgID = 0x153A;
        protected const ushort SubscribeMsgID = 0x153B;
        protected const ushort UnsubscribeMsgID = 0x153C;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments run Get, GetResp, Subscribe, Unsubscribe, Notify, which differs from the
            /// declaration order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
