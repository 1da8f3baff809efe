/*
 * Buffered list prop of GESTURE_CONTROL_ITEM values under 0x456A to 0x456E. A single item is sent
 * as a command by GestureControlSetProp at the next ID, 0x456F. Both ends here pass get, get
 * response, subscribe, unsubscribe and notify in that order.
 */
namespace QECommon
{
    public class GestureControlGetProp : ClientBufferListRPropManaged<GESTURE_CONTROL_ITEM, GestureControlGetProp>
    {
        protected const ushort GetMsgID = 0x456A;
        protected const ushort NotifyMsgID = 0x456B;
        protected const ushort GetRespMsgID = 0x456C;
        protected const ushort SubscribeMsgID = 0x456D;
        protected const ushort UnsubscribeMsgID = 0x456E;

        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
