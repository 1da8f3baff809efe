/*
 * Binds an UPDATE_MOTION_CONFIG command to ID 0x504E on a service-listened base;
 * NanoleafUpdateMotionConfigAckProp replies on 0x504F wrapping the same payload.
 */
using QECommon.Nanoleaf;

namespace QECommon
{
    public class NanoleafUpdateMotionConfigProp : ServiceListenedCPPropManaged<UPDATE_MOTION_CONFIG, NanoleafUpdateMotionConfigProp>
    {
        protected const ushort CommandMsgID = 0x504E;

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
