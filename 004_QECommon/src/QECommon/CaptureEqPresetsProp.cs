/*
 * Declares a list property whose items are EQUALIZER_PRESET_DATA. Client and service share five
 * message ids.
 */
namespace QECommon
{
    public class CaptureEqPresetsProp : ClientBufferListRPropManaged<EQUALIZER_PRESET_DATA, CaptureEqPresetsProp>
    {
        protected const ushort GetMsgID = 0x5216;
        protected const ushort NotifyMsgID = 0x5217;
        protected const ushort GetRespMsgID = 0x5218;
        protected const ushort SubscribeMsgID = 0x5219;
        protected const ushort UnsubscribeMsgID = 0x521A;

        public class Client : BaseClient
        {
            /// <summary>
            /// Order given to the base: get 0x5216, get-response 0x5218, subscribe 0x5219,
            /// unsubscribe 0x521A, then notify 0x5217. Service uses the same order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
