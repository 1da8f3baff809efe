/*
 * Command prop whose payload wraps a PRODUCT_INFO in MANAGED_COMMAND_ACK, sent under 0x4525, one
 * past the connect request's 0x4524. Both ends share CommandMsgID.
 */
namespace QECommon
{
    public class GameCentricLightingConnectDeviceAckProp : ClientListenedCPPropManaged<MANAGED_COMMAND_ACK<GameCentricLighting.PRODUCT_INFO>, GameCentricLightingConnectDeviceAckProp>
    {
        protected const ushort CommandMsgID = 0x4525;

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
