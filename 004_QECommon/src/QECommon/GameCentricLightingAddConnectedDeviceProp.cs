/*
 * Command prop carrying one PRODUCT_INFO under message 0x4521. Client and Service are both built
 * from CommandMsgID, so the two ends agree on it.
 */
namespace QECommon
{
    public class GameCentricLightingAddConnectedDeviceProp : ClientListenedCPPropManaged<GameCentricLighting.PRODUCT_INFO, GameCentricLightingAddConnectedDeviceProp>
    {
        protected const ushort CommandMsgID = 0x4521;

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
