/*
 * Ties the GAME_INFO command property to message ID 0x4566, which its Client and its Service both
 * use.
 */
namespace QECommon
{
    public class AddGameInfoProp : ServiceListenedCPPropManaged<GAME_INFO, AddGameInfoProp>
    {
        protected const ushort CommandMsgID = 0x4566;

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
