/*
 * Declares a command property carrying DUMP_FILE_INFO; client and service are both built on the
 * one command id.
 */
namespace QECommon
{
    public class CrashDumpInfoProp : ServiceListenedCPPropManaged<DUMP_FILE_INFO, CrashDumpInfoProp>
    {
        protected const ushort CommandMsgID = 0x1101;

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
