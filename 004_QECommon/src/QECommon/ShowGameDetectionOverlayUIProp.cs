/*
 * ShowGameDetectionOverlayUIProp is typed on GAME_DETECTION_OVERLAY_INFO. Client and Service both
 * pass CommandMsgID to their base constructors, so both ends share one message id.
 */
namespace QECommon
{
    public class ShowGameDetectionOverlayUIProp : ClientListenedCPPropManaged<GAME_DETECTION_OVERLAY_INFO, ShowGameDetectionOverlayUIProp>
    {
        protected const ushort CommandMsgID = 0x4555;

        public class Client : BaseClient
        {
            public Client() : base(CommandMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(CommandMsgID) { }
        }
    }
}
