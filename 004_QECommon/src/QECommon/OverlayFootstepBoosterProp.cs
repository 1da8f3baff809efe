/*
 * Declares a PRODUCT_FOOTSTEP_BOOSTER property on the consecutive IDs 0x7044 to 0x7048 and no Set
 * ID; Client and Service hand the same five constants to their bases.
 */
namespace QECommon
{
    public class OverlayFootstepBoosterProp : ClientBufferRPropManaged<PRODUCT_FOOTSTEP_BOOSTER, OverlayFootstepBoosterProp>
    {
        protected const ushort GetMsgID = 0x7044;
        protected const ushort NotifyMsgID = 0x7045;
        protected const ushort GetRespMsgID = 0x7046;
        protected const ushort SubscribeMsgID = 0x7047;
        protected const ushort UnsubscribeMsgID = 0x7048;

        public class Client : BaseClient
        {
            /// <summary>
            /// NotifyMsgID is passed last even though it is declared second, so keep this order
            /// identical in Service.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
