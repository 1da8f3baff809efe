/*
 * Declares a command property carrying a STRING; client and service are both built on the one
 * command id.
 */
namespace QECommon
{
    public class CaptureDumpProp : ServiceListenedCPPropManaged<STRING, CaptureDumpProp>
    {
        protected const ushort CommandMsgID = 0x405B;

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
