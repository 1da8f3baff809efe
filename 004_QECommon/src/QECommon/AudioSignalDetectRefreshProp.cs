/*
 * A command property with no payload type, tied to message ID 0x1033, which its Client and its
 * Service both use.
 */
namespace QECommon
{
    public class AudioSignalDetectRefreshProp : CommandProp<AudioSignalDetectRefreshProp>
    {
        protected const ushort CommandMsgID = 0x1033;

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
