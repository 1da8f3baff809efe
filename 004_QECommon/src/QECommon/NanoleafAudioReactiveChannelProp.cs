/*
 * Binds an AUDIO_REACTIVE_CHANNEL property to six message IDs. Its Client and Service sides are
 * built on the base class's client and service types.
 */
using QECommon.Nanoleaf;

namespace QECommon
{
    public class NanoleafAudioReactiveChannelProp : ClientBufferPropManaged<AUDIO_REACTIVE_CHANNEL, NanoleafAudioReactiveChannelProp>
    {
        protected const ushort GetMsgID = 0x5050;
        protected const ushort SetMsgID = 0x5051;
        protected const ushort NotifyMsgID = 0x5052;
        protected const ushort GetRespMsgID = 0x5053;
        protected const ushort SubscribeMsgID = 0x5054;
        protected const ushort UnsubscribeMsgID = 0x5055;

        public class Client : BaseClient
        {
            /// <summary>
            /// Passed as Set, Get, GetResp, Subscribe, Unsubscribe, Notify, which differs from the
            /// declaration order. Service passes the identical list, so change both together.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
