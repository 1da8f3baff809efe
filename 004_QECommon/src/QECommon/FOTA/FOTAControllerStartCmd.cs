/*
 * Defines the command that carries FOTA_CLIENT_START_INFO, with one ID shared by Client and
 * Service.
 */
namespace QECommon.FOTA
{
    public class FOTAControllerStartCmd : ServiceListenedCPPropManaged<FOTA_CLIENT_START_INFO, FOTAControllerStartCmd>
    {
        protected const ushort CommandMsgID = 0x450A;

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
