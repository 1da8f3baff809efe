/*
 * Connect request carrying one PRODUCT_INFO under 0x4524. Unlike the add, update and delete props,
 * it derives from ServiceListenedCPPropManaged; both ends share CommandMsgID.
 */
namespace QECommon
{
    public class GameCentricLightingConnectDeviceProp : ServiceListenedCPPropManaged<GameCentricLighting.PRODUCT_INFO, GameCentricLightingConnectDeviceProp>
    {
        protected const ushort CommandMsgID = 0x4524;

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
