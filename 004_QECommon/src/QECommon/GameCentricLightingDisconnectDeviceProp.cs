/*
 * Disconnect request with one PRODUCT_INFO under 0x4526, derived from ServiceListenedCPPropManaged
 * like the connect request. Both ends share CommandMsgID.
 */
namespace QECommon
{
    public class GameCentricLightingDisconnectDeviceProp : ServiceListenedCPPropManaged<GameCentricLighting.PRODUCT_INFO, GameCentricLightingDisconnectDeviceProp>
    {
        protected const ushort CommandMsgID = 0x4526;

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
