/*
 * Defines a byte property with no set ID, its five IDs following those of EnableDetectorProp;
 * Client and Service pass them as get, get response, subscribe, unsubscribe, notify.
 */
namespace QECommon
{
    public class EnableGameDetectionOverlayProp : ClientBufferRPropUnmanaged<byte, EnableGameDetectionOverlayProp>
    {
        protected const ushort GetMsgID = 0x454D;
        protected const ushort NotifyMsgID = 0x454E;
        protected const ushort GetRespMsgID = 0x454F;
        protected const ushort SubscribeMsgID = 0x4550;
        protected const ushort UnsubscribeMsgID = 0x4551;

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
