/*
 * A command carrying one byte argument on message ID 0x4058. The Client and Service sides both
 * pass that ID to their bases.
 */
namespace QECommon
{
    public class MicDspEffectEnableProp : ServiceListenedCPPropUnmanaged<byte, MicDspEffectEnableProp>
    {
        protected const ushort CommandMsgID = 0x4058;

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
