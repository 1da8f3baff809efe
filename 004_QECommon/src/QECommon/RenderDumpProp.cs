/*
 * RenderDumpProp is typed on STRING. Client and Service both pass CommandMsgID to their bases, so
 * both ends share one id.
 */
namespace QECommon
{
    public class RenderDumpProp : ServiceListenedCPPropManaged<STRING, RenderDumpProp>
    {
        protected const ushort CommandMsgID = 0x405A;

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
