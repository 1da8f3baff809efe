/*
 * Declares a one-byte property exchanged between a client and a service over five message ids for
 * get, get response, subscribe, unsubscribe and notify. Client and Service pass the same ids in
 * the same order to their bases, so both sides use matching messages.
 */
namespace QECommon
{
    public class FunctionAvailableProp : ClientBufferRPropUnmanaged<byte, FunctionAvailableProp>
    {
        protected const ushort GetMsgID = 0x1001;
        protected const ushort NotifyMsgID = 0x1002;
        protected const ushort GetRespMsgID = 0x1003;
        protected const ushort SubscribeMsgID = 0x1004;
        protected const ushort UnsubscribeMsgID = 0x1005;

        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
