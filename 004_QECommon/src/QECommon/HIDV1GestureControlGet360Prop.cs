/*
 * Read-only gesture data prop under 0x207E to 0x2082, built like HIDV1GestureControlGetProp but
 * with its own IDs and the extra service code 0xDF instead of 0xDE. Both ends pass the IPC IDs in
 * the same order.
 */
namespace QECommon
{
    public class HIDV1GestureControlGet360Prop : HIDV1OperatorRManaged<HIDV1_GESTURE_CONTROL_DATA, HIDV1GestureControlGet360Prop>
    {
        protected const ushort GetMsgID = 0x207E;
        protected const ushort NotifyMsgID = 0x207F;
        protected const ushort GetRespMsgID = 0x2080;
        protected const ushort SubscribeMsgID = 0x2081;
        protected const ushort UnsubscribeMsgID = 0x2082;

        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 0xDF) { }
        }
    }
}
