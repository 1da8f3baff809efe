/*
 * RemoveGameProp is typed on STRING_LIST. Client and Service hand the same CommandMsgID to their
 * bases, one below RemoveGameAckProp's id.
 */
namespace QECommon
{
    public class RemoveGameProp : ServiceListenedCPPropManaged<STRING_LIST, RemoveGameProp>
    {
        protected const ushort CommandMsgID = 0x453C;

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
