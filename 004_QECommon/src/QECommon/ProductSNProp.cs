/*
 * A STRING property with get, reply, subscribe, unsubscribe and notify message ids but no set id,
 * and both nested sides share them.
 */
namespace QECommon
{
    public class ProductSNProp : ClientBufferRPropManaged<STRING, ProductSNProp>
    {
        protected const ushort GetMsgID = 0x1006;
        protected const ushort NotifyMsgID = 0x1007;
        protected const ushort GetRespMsgID = 0x1008;
        protected const ushort SubscribeMsgID = 0x1009;
        protected const ushort UnsubscribeMsgID = 0x100A;

        public class Client : BaseClient
        {
            /// <summary>
            /// Notify's 0x1007 is passed last, after 0x1008, 0x1009 and 0x100A, because the base
            /// takes its ids in that order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
