/*
 * Defines a byte-valued command on id 0x4057, and Client and Service both pass that one id to the
 * ServiceListenedCPPropUnmanaged base.
 */
namespace QECommon
{
    public class SpectrumEffectEnableProp : ServiceListenedCPPropUnmanaged<byte, SpectrumEffectEnableProp>
    {
        protected const ushort CommandMsgID = 0x4057;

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
