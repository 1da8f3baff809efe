/*
 * Command prop carrying one GAME_INFO under 0x4567. Client and Service are built from the same
 * CommandMsgID.
 */
namespace QECommon
{
    public class GameInfoAddedProp : ClientListenedCPPropManaged<GAME_INFO, GameInfoAddedProp>
    {
        protected const ushort CommandMsgID = 0x4567;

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
