/*
 * Command with no payload type, only the ID 0x4528, derived from ServiceListenedCProp. Client and
 * Service both pass CommandMsgID.
 */
namespace QECommon
{
    public class GameCentricLightingRescanLightingDeviceProp : ServiceListenedCProp<GameCentricLightingRescanLightingDeviceProp>
    {
        protected const ushort CommandMsgID = 0x4528;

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
