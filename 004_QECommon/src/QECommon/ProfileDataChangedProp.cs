/*
 * A byte property with get, reply, subscribe, unsubscribe and notify ids and no set id, and Client
 * and Service share them.
 */
namespace QECommon
{
    public class ProfileDataChangedProp : ClientBufferRPropUnmanaged<byte, ProfileDataChangedProp>
    {
        protected const ushort GetMsgID = 0x5245;
        protected const ushort NotifyMsgID = 0x5246;
        protected const ushort GetRespMsgID = 0x5247;
        protected const ushort SubscribeMsgID = 0x5248;
        protected const ushort UnsubscribeMsgID = 0x5249;

        public class Client : BaseClient
        {
            /// <summary>
            /// The base receives 0x5245, 0x5247, 0x5248, 0x5249 and then notify's 0x5246, so the
            /// order follows role rather than value.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
