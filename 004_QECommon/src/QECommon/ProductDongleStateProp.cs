/*
 * A DONGLE_STATE property with get, reply, subscribe, unsubscribe and notify message ids but no
 * set id, and Client and Service share them.
 */
namespace QECommon
{
    public class ProductDongleStateProp : ClientBufferRPropManaged<DONGLE_STATE, ProductDongleStateProp>
    {
        protected const ushort GetMsgID = 0x101F;
        protected const ushort NotifyMsgID = 0x1020;
        protected const ushort GetRespMsgID = 0x1021;
        protected const ushort SubscribeMsgID = 0x1022;
        protected const ushort UnsubscribeMsgID = 0x1023;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order here is get, reply, subscribe, unsubscribe, notify, so notify's 0x1020 is
            /// passed last, after 0x1023.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
