/*
 * Defines command message 0x5288 with a Client and a Service type, each passing that id to its
 * ServiceListenedCProp base.
 */
namespace QECommon
{
    public class SyncUserProfileProp : ServiceListenedCProp<SyncUserProfileProp>
    {
        protected const ushort CommandMsgID = 0x5288;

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
