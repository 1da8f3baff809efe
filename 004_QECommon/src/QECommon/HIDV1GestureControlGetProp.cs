/*
 * Read-only prop of HIDV1_GESTURE_CONTROL_DATA under 0x2078 to 0x207C. The service appends the
 * extra code 0xDE after the five IPC IDs, which both ends pass in the same order.
 */
namespace QECommon
{
    public class HIDV1GestureControlGetProp : HIDV1OperatorRManaged<HIDV1_GESTURE_CONTROL_DATA, HIDV1GestureControlGetProp>
    {
        protected const ushort GetMsgID = 0x2078;
        protected const ushort NotifyMsgID = 0x2079;
        protected const ushort GetRespMsgID = 0x207A;
        protected const ushort SubscribeMsgID = 0x207B;
        protected const ushort UnsubscribeMsgID = 0x207C;

        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 0xDE) { }
        }
    }
}
