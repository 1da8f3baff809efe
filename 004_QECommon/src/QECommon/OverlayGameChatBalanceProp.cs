/*
 * Declares a PRODUCT_VOICE_BALANCE property on the consecutive IDs 0x702B to 0x702F, without a Set
 * ID, shared by the nested Client and Service.
 */
namespace QECommon
{
    public class OverlayGameChatBalanceProp : ClientBufferRPropManaged<PRODUCT_VOICE_BALANCE, OverlayGameChatBalanceProp>
    {
        protected const ushort GetMsgID = 0x702B;
        protected const ushort NotifyMsgID = 0x702C;
        protected const ushort GetRespMsgID = 0x702D;
        protected const ushort SubscribeMsgID = 0x702E;
        protected const ushort UnsubscribeMsgID = 0x702F;

        public class Client : BaseClient
        {
            /// <summary>
            /// The argument order Get, GetResp, Subscribe, Unsubscribe, Notify must stay the same
            /// as in Service.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
