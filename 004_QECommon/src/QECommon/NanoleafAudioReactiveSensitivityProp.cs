/*
 * Binds a byte value to the six consecutive message IDs 0x5056 to 0x505B, and nested Client and
 * Service pass identical IDs to their bases.
 */
namespace QECommon
{
    public class NanoleafAudioReactiveSensitivityProp : ClientBufferPropUnmanaged<byte, NanoleafAudioReactiveSensitivityProp>
    {
        protected const ushort GetMsgID = 0x5056;
        protected const ushort SetMsgID = 0x5057;
        protected const ushort NotifyMsgID = 0x5058;
        protected const ushort GetRespMsgID = 0x5059;
        protected const ushort SubscribeMsgID = 0x505A;
        protected const ushort UnsubscribeMsgID = 0x505B;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments go in the order Set, Get, GetResp, Subscribe, Unsubscribe, Notify, which
            /// differs from the declaration order; keep it when editing.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
