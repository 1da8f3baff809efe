/*
 * Derives from ClientListenedCProp, whereas RescanGameInfoListControlProp, one id lower, uses
 * ServiceListenedCProp. Client and Service both pass CommandMsgID to their bases.
 */
namespace QECommon
{
    public class RescanGameInfoListControlAckProp : ClientListenedCProp<RescanGameInfoListControlAckProp>
    {
        protected const ushort CommandMsgID = 0x4540;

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
