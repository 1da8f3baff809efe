/*
 * Declares a command property carrying a byte; client and service are both built on the one
 * command id.
 */
namespace QECommon
{
    public class CaptureEqEffectEnableProp : ServiceListenedCPPropUnmanaged<byte, CaptureEqEffectEnableProp>
    {
        protected const ushort CommandMsgID = 0x4059;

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
