/*
 * Defines command message 0x681A with a Client and a Service type, and each passes that same id to
 * its ServiceListenedCProp base.
 */
namespace QECommon
{
    public class SotaStartDownloadProp : ServiceListenedCProp<SotaStartDownloadProp>
    {
        protected const ushort CommandMsgID = 0x681A;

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
