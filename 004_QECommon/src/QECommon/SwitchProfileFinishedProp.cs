/*
 * Defines command message 0x527F with a Client and a Service type, each passing that id to its
 * ClientListenedCProp base.
 */
namespace QECommon
{
    public class SwitchProfileFinishedProp : ClientListenedCProp<SwitchProfileFinishedProp>
    {
        protected const ushort CommandMsgID = 0x527F;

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
