/*
 * Acknowledgement prop wrapping a PRODUCT_INFO in MANAGED_COMMAND_ACK under 0x4527, one past the
 * disconnect request's 0x4526. Both ends share CommandMsgID.
 */
namespace QECommon
{
    public class GameCentricLightingDisconnectDeviceAckProp : ClientListenedCPPropManaged<MANAGED_COMMAND_ACK<GameCentricLighting.PRODUCT_INFO>, GameCentricLightingDisconnectDeviceAckProp>
    {
        protected const ushort CommandMsgID = 0x4527;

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
