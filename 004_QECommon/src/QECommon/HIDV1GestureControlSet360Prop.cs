/*
 * Write prop for one HIDV1_GESTURE_CONTROL_ITEM under 0x2083. The service adds the code 0xE1 after
 * the shared SetMsgID.
 */
namespace QECommon
{
    public class HIDV1GestureControlSet360Prop : HIDV1OperatorWUnmanaged<HIDV1_GESTURE_CONTROL_ITEM, HIDV1GestureControlSet360Prop>
    {
        protected const ushort SetMsgID = 0x2083;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, 0xE1) { }
        }
    }
}
