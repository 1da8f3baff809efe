/*
 * SotaCheckAvailableProp takes no value type argument. Client and Service hand the same
 * CommandMsgID to their bases, so both ends share one id.
 */
namespace QECommon
{
    public class SotaCheckAvailableProp : ServiceListenedCProp<SotaCheckAvailableProp>
    {
        protected const ushort CommandMsgID = 0x6822;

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
