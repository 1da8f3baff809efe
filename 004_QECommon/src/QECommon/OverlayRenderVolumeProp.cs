/*
 * Declares a PRODUCT_VOLUME property on the consecutive IDs 0x703A to 0x703E, with no Set ID,
 * shared by its nested Client and Service.
 */
namespace QECommon
{
    public class OverlayRenderVolumeProp : ClientBufferRPropManaged<PRODUCT_VOLUME, OverlayRenderVolumeProp>
    {
        protected const ushort GetMsgID = 0x703A;
        protected const ushort NotifyMsgID = 0x703B;
        protected const ushort GetRespMsgID = 0x703C;
        protected const ushort SubscribeMsgID = 0x703D;
        protected const ushort UnsubscribeMsgID = 0x703E;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments run Get, GetResp, Subscribe, Unsubscribe, Notify, identical to Service.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
