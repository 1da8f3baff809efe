/*
 * Defines a command with no payload type, its ID one below that of the confirm command, used by
 * both Client and Service.
 */
namespace QECommon.FOTA
{
    public class FOTAControllerStartNextCmd : ServiceListenedCProp<FOTAControllerStartNextCmd>
    {
        protected const ushort CommandMsgID = 0x450B;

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
