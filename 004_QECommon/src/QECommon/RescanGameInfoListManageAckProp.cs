/*
 * Derives from ServiceListenedCProp, whereas RescanGameInfoListManageProp, one id lower, uses
 * ClientListenedCProp. Client and Service both pass CommandMsgID to their bases.
 */
namespace QECommon
{
    public class RescanGameInfoListManageAckProp : ServiceListenedCProp<RescanGameInfoListManageAckProp>
    {
        protected const ushort CommandMsgID = 0x4553;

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
