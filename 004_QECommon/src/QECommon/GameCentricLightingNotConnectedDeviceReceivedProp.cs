/*
 * Command prop carrying one PRODUCT_INFO under 0x4529, one above the rescan command's 0x4528. It
 * derives from ClientListenedCPPropManaged, and both ends share CommandMsgID.
 */
namespace QECommon
{
    public class GameCentricLightingNotConnectedDeviceReceivedProp : ClientListenedCPPropManaged<GameCentricLighting.PRODUCT_INFO, GameCentricLightingNotConnectedDeviceReceivedProp>
    {
        protected const ushort CommandMsgID = 0x4529;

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
