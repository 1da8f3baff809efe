/*
 * Declares a byte property for base station state, with a client and a service built on the same
 * five message ids.
 */
namespace QECommon
{
    public class BaseStationStateProp : ClientBufferRPropUnmanaged<byte, BaseStationStateProp>
    {
        protected const ushort GetMsgID = 0x1024;
        protected const ushort NotifyMsgID = 0x1025;
        protected const ushort GetRespMsgID = 0x1026;
        protected const ushort SubscribeMsgID = 0x1027;
        protected const ushort UnsubscribeMsgID = 0x1028;

        public class Client : BaseClient
        {
            /// <summary>
            /// Ids go to the base as get, get-response, subscribe, unsubscribe, notify: 0x1024,
            /// 0x1026, 0x1027, 0x1028, then 0x1025. Service uses this order too.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
