/*
 * Derives from ClientListenedCProp with no value type argument. Client and Service hand the same
 * CommandMsgID to their bases, one below the Ack's.
 */
namespace QECommon
{
    public class RescanGameInfoListManageProp : ClientListenedCProp<RescanGameInfoListManageProp>
    {
        protected const ushort CommandMsgID = 0x4552;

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
