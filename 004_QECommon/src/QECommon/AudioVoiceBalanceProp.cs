/*
 * Gives the byte buffer property six consecutive message IDs, 0x1052 to 0x1057, and builds its
 * Client and Service from the same set.
 */
namespace QECommon
{
    public class AudioVoiceBalanceProp : ClientBufferPropUnmanaged<byte, AudioVoiceBalanceProp>
    {
        protected const ushort GetMsgID = 0x1052;
        protected const ushort SetMsgID = 0x1053;
        protected const ushort NotifyMsgID = 0x1054;
        protected const ushort GetRespMsgID = 0x1055;
        protected const ushort SubscribeMsgID = 0x1056;
        protected const ushort UnsubscribeMsgID = 0x1057;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments follow the base constructor's order, Set first and Notify last, not the
            /// order of declaration.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
