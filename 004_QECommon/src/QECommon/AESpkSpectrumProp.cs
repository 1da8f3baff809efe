/*
 * Ties the AUDIO_SPECTRUM command property to a single message ID, 0x4055, which its Client and
 * its Service both pass to their base constructors.
 */
using QESE;

namespace QECommon
{
    public class AESpkSpectrumProp : ClientListenedCPPropManaged<AUDIO_SPECTRUM, AESpkSpectrumProp>
    {
        protected const ushort CommandMsgID = 0x4055;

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
