/*
 * Binds MANAGED_COMMAND_ACK<UPDATE_MOTION_CONFIG> to command ID 0x504F, one above
 * NanoleafUpdateMotionConfigProp's 0x504E, on a client-listened base; Client and Service share it.
 */
using QECommon.Nanoleaf;

namespace QECommon
{
    public class NanoleafUpdateMotionConfigAckProp : ClientListenedCPPropManaged<MANAGED_COMMAND_ACK<UPDATE_MOTION_CONFIG>, NanoleafUpdateMotionConfigAckProp>
    {
        protected const ushort CommandMsgID = 0x504F;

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
