/*
 * Defines a command on id 0x4554 that carries a STRING value, and Client and Service pass that id
 * to the same base.
 */
namespace QECommon
{
    public class UninstalledGameProp : ServiceListenedCPPropManaged<STRING, UninstalledGameProp>
    {
        protected const ushort CommandMsgID = 0x4554;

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
