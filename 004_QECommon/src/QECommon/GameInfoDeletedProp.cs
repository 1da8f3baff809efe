/*
 * Command prop carrying one GAME_INFO under 0x4568, between added and update. Both ends share
 * CommandMsgID.
 */
namespace QECommon
{
    public class GameInfoDeletedProp : ClientListenedCPPropManaged<GAME_INFO, GameInfoDeletedProp>
    {
        protected const ushort CommandMsgID = 0x4568;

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
