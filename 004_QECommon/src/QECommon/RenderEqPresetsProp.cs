/*
 * RenderEqPresetsProp uses the list base with EQUALIZER_PRESET_DATA. It defines ids 0x5206 to
 * 0x520A, directly after RenderEqCurrentPresetProp's range, and has no Set id.
 */
namespace QECommon
{
    public class RenderEqPresetsProp : ClientBufferListRPropManaged<EQUALIZER_PRESET_DATA, RenderEqPresetsProp>
    {
        protected const ushort GetMsgID = 0x5206;
        protected const ushort NotifyMsgID = 0x5207;
        protected const ushort GetRespMsgID = 0x5208;
        protected const ushort SubscribeMsgID = 0x5209;
        protected const ushort UnsubscribeMsgID = 0x520A;

        public class Client : BaseClient
        {
            /// <summary>
            /// Argument order is Get, GetResp, Subscribe, Unsubscribe, Notify. Service passes the
            /// same sequence.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
