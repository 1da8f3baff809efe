/*
 * Command prop carrying one PRODUCT_INFO under 0x4522, the ID right after add's 0x4521. Client and
 * Service share CommandMsgID.
 */
namespace QECommon
{
    public class GameCentricLightingDeleteConnectedDeviceProp : ClientListenedCPPropManaged<GameCentricLighting.PRODUCT_INFO, GameCentricLightingDeleteConnectedDeviceProp>
    {
        protected const ushort CommandMsgID = 0x4522;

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
