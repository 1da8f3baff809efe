/*
 * Ties the ADD_GAME_RESP command property to message ID 0x4547, which its Client and its Service
 * both use.
 */
namespace QECommon
{
    public class AppAddGameResponseProp : ClientListenedCPPropManaged<ADD_GAME_RESP, AppAddGameResponseProp>
    {
        protected const ushort CommandMsgID = 0x4547;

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
