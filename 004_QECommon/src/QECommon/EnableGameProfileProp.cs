/*
 * Ties GAME_ENABLE_PROFILE_INFO to one command ID that Client and Service both use.
 */
namespace QECommon
{
    public class EnableGameProfileProp : ServiceListenedCPPropManaged<GAME_ENABLE_PROFILE_INFO, EnableGameProfileProp>
    {
        protected const ushort CommandMsgID = 0x4546;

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
