/*
 * Defines a command on id 0x453E that carries an UPDATE_GAME_LINKED_PROFILE_LIST, and Client and
 * Service pass that id to the same base.
 */
namespace QECommon
{
    public class UpdateGameLinkedProfileProp : ServiceListenedCPPropManaged<UPDATE_GAME_LINKED_PROFILE_LIST, UpdateGameLinkedProfileProp>
    {
        protected const ushort CommandMsgID = 0x453E;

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
