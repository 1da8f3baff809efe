/*
 * Command prop carrying one GAME_INFO under 0x4569, after added and deleted. Both ends share
 * CommandMsgID.
 */
namespace QECommon
{
    public class GameInfoUpdateProp : ClientListenedCPPropManaged<GAME_INFO, GameInfoUpdateProp>
    {
        protected const ushort CommandMsgID = 0x4569;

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
