/*
 * Declares a PAIRED_PRODUCT_INFO property on IDs 0x70B0 to 0x70B4, the block right after the
 * single command IDs 0x70AE and 0x70AF, with no Set ID.
 */
namespace QECommon
{
    public class OverlayPairedProductInfoProp : ClientBufferRPropManaged<PAIRED_PRODUCT_INFO, OverlayPairedProductInfoProp>
    {
        protected const ushort GetMsgID = 0x70B0;
        protected const ushort NotifyMsgID = 0x70B1;
        protected const ushort GetRespMsgID = 0x70B2;
        protected const ushort SubscribeMsgID = 0x70B3;
        protected const ushort UnsubscribeMsgID = 0x70B4;

        public class Client : BaseClient
        {
            /// <summary>
            /// Client and Service pass the same five arguments in the same order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
