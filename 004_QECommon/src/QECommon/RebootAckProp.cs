/*
 * RebootAckProp is typed on byte. Client and Service both pass CommandMsgID to their bases, so
 * both ends use one message id, one above RebootProp's.
 */
namespace QECommon
{
    public class RebootAckProp : ClientListenedCPPropUnmanaged<byte, RebootAckProp>
    {
        protected const ushort CommandMsgID = 0x1061;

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
