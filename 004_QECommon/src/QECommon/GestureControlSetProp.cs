/*
 * Command prop carrying one GESTURE_CONTROL_ITEM under 0x456F, derived from
 * ServiceListenedCPPropManaged. Both ends share CommandMsgID.
 */
namespace QECommon
{
    public class GestureControlSetProp : ServiceListenedCPPropManaged<GESTURE_CONTROL_ITEM, GestureControlSetProp>
    {
        protected const ushort CommandMsgID = 0x456F;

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
