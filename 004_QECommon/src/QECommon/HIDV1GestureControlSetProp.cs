/*
 * Write prop for one HIDV1_GESTURE_CONTROL_ITEM under 0x207D, the ID just after the get prop's
 * range. The service adds the code 0xE0.
 */
namespace QECommon
{
    public class HIDV1GestureControlSetProp : HIDV1OperatorWUnmanaged<HIDV1_GESTURE_CONTROL_ITEM, HIDV1GestureControlSetProp>
    {
        protected const ushort SetMsgID = 0x207D;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, 0xE0) { }
        }
    }
}
