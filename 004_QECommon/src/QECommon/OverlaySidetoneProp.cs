/*
 * Declares a PRODUCT_SIDETONE property on the consecutive IDs 0x703F to 0x7043, with no Set ID,
 * shared by the nested Client and Service.
 */
namespace QECommon
{
    public class OverlaySidetoneProp : ClientBufferRPropManaged<PRODUCT_SIDETONE, OverlaySidetoneProp>
    {
        protected const ushort GetMsgID = 0x703F;
        protected const ushort NotifyMsgID = 0x7040;
        protected const ushort GetRespMsgID = 0x7041;
        protected const ushort SubscribeMsgID = 0x7042;
        protected const ushort UnsubscribeMsgID = 0x7043;

        public class Client : BaseClient
        {
            /// <summary>
            /// Notify is passed last although it is declared second, and Service keeps the same
            /// order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
