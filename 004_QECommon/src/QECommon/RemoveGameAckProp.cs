/*
 * RemoveGameAckProp is typed on STRING_LIST. Its id is one above RemoveGameProp's, and Client and
 * Service both pass it to their bases.
 */
namespace QECommon
{
    public class RemoveGameAckProp : ClientListenedCPPropManaged<STRING_LIST, RemoveGameAckProp>
    {
        protected const ushort CommandMsgID = 0x453D;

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
