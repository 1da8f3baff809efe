/*
 * Binds a byte property to six message IDs. Its Client and Service sides are built on the base
 * class's client and service types, and each passes those IDs to its base.
 */
namespace QECommon
{
    public class LightingOnProp : ClientBufferPropUnmanaged<byte, LightingOnProp>
    {
        protected const ushort GetMsgID = 0x560E;
        protected const ushort SetMsgID = 0x560F;
        protected const ushort NotifyMsgID = 0x5610;
        protected const ushort GetRespMsgID = 0x5611;
        protected const ushort SubscribeMsgID = 0x5612;
        protected const ushort UnsubscribeMsgID = 0x5613;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order passed is Set, Get, GetResp, Subscribe, Unsubscribe, Notify, not the
            /// declaration order. Service must pass the same order, so change both together.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
