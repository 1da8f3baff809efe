/*
 * Derives from ServiceListenedCProp with no value type argument. Client and Service hand the same
 * CommandMsgID to their bases, one below the Ack's id.
 */
namespace QECommon
{
    public class RescanGameInfoListControlProp : ServiceListenedCProp<RescanGameInfoListControlProp>
    {
        protected const ushort CommandMsgID = 0x453F;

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
