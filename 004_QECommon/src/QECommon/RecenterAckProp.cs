/*
 * RecenterAckProp is typed on byte. Its nested Client and Service both pass CommandMsgID to their
 * base constructors, so both ends agree on one id.
 */
namespace QECommon
{
    public class RecenterAckProp : ClientListenedCPPropUnmanaged<byte, RecenterAckProp>
    {
        protected const ushort CommandMsgID = 0x2084;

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
