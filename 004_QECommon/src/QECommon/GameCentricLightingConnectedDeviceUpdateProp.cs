/*
 * Command prop carrying an updated PRODUCT_INFO under 0x4523. Like add and delete, it derives from
 * ClientListenedCPPropManaged, and both ends share CommandMsgID.
 */
namespace QECommon
{
    public class GameCentricLightingConnectedDeviceUpdateProp : ClientListenedCPPropManaged<GameCentricLighting.PRODUCT_INFO, GameCentricLightingConnectedDeviceUpdateProp>
    {
        protected const ushort CommandMsgID = 0x4523;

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
