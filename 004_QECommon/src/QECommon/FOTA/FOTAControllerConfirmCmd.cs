/*
 * Defines a command with no payload type under one ID that its Client and Service both use.
 */
namespace QECommon.FOTA
{
    public class FOTAControllerConfirmCmd : ServiceListenedCProp<FOTAControllerConfirmCmd>
    {
        protected const ushort CommandMsgID = 0x450C;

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
