/*
 * A command with no payload type argument, bound to the single id 0x5287 on both the Client and
 * Service side.
 */
namespace QECommon
{
    public class ProfileGetProp : ServiceListenedCProp<ProfileGetProp>
    {
        protected const ushort CommandMsgID = 0x5287;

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
