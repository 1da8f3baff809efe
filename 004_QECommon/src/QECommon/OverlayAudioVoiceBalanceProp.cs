/*
 * Binds PRODUCT_VOICE_BALANCE to the five consecutive message IDs 0x706D to 0x7071, with no Set ID
 * declared or passed; Client and Service pass identical IDs.
 */
namespace QECommon
{
    public class OverlayAudioVoiceBalanceProp : ClientBufferRPropManaged<PRODUCT_VOICE_BALANCE, OverlayAudioVoiceBalanceProp>
    {
        protected const ushort GetMsgID = 0x706D;
        protected const ushort NotifyMsgID = 0x706E;
        protected const ushort GetRespMsgID = 0x706F;
        protected const ushort SubscribeMsgID = 0x7070;
        protected const ushort UnsubscribeMsgID = 0x7071;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order is Get, GetResp, Subscribe, Unsubscribe, Notify, although Notify is
            /// declared before GetResp.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
