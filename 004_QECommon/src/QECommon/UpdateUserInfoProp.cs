/*
 * Defines a command on id 0x600E that carries an UPDATE_USER_INFO value, and Client and Service
 * share that id.
 */
namespace QECommon
{
    public class UpdateUserInfoProp : ServiceListenedCPPropManaged<UPDATE_USER_INFO, UpdateUserInfoProp>
    {
        protected const ushort CommandMsgID = 0x600E;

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
