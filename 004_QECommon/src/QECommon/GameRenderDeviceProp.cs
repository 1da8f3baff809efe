/*
 * Read-only buffered prop holding an AUDIO_DEVICE_PATH under 0x550B to 0x550F. No set ID is
 * passed, unlike the byte props with six IDs, and both ends pass the five IDs in the same order.
 */
namespace QECommon
{
    public class GameRenderDeviceProp : ClientBufferRPropManaged<AUDIO_DEVICE_PATH, GameRenderDeviceProp>
    {
        protected const ushort GetMsgID = 0x550B;
        protected const ushort NotifyMsgID = 0x550C;
        protected const ushort GetRespMsgID = 0x550D;
        protected const ushort SubscribeMsgID = 0x550E;
        protected const ushort UnsubscribeMsgID = 0x550F;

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
