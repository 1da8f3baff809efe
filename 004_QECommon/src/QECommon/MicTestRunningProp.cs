/*
 * Binds a byte property to six message IDs, shared by Client and Service sides built on the base
 * class's client and service types.
 */
namespace QECommon
{
    public class MicTestRunningProp : ClientBufferPropUnmanaged<byte, MicTestRunningProp>
    {
        protected const ushort GetMsgID = 0x5026;
        protected const ushort SetMsgID = 0x5027;
        protected const ushort NotifyMsgID = 0x5028;
        protected const ushort GetRespMsgID = 0x5029;
        protected const ushort SubscribeMsgID = 0x502A;
        protected const ushort UnsubscribeMsgID = 0x502B;

        public class Client : BaseClient
        {
            /// <summary>
            /// Passed as Set, Get, GetResp, Subscribe, Unsubscribe, Notify, which differs from the
            /// declaration order. Service must match exactly.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
