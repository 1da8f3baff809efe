/*
 * Declares a RADIAL_ITEMS property on the consecutive IDs 0x7086 to 0x708A, with no Set ID, shared
 * by the nested Client and Service.
 */
namespace QECommon
{
    public class OverlayRadialItemsProp : ClientBufferRPropManaged<RADIAL_ITEMS, OverlayRadialItemsProp>
    {
        protected const ushort GetMsgID = 0x7086;
        protected const ushort NotifyMsgID = 0x7087;
        protected const ushort GetRespMsgID = 0x7088;
        protected const ushort SubscribeMsgID = 0x7089;
        protected const ushort UnsubscribeMsgID = 0x708A;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order is Get, GetResp, Subscribe, Unsubscribe, Notify, and Service must pass the
            /// same.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
