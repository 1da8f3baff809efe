/*
 * RenderEqCurrentPresetProp is typed on STRING and defines five consecutive ids, 0x5201 to 0x5205,
 * with no Set id. Client and Service both hand them to their bases.
 */
namespace QECommon
{
    public class RenderEqCurrentPresetProp : ClientBufferRPropManaged<STRING, RenderEqCurrentPresetProp>
    {
        protected const ushort GetMsgID = 0x5201;
        protected const ushort NotifyMsgID = 0x5202;
        protected const ushort GetRespMsgID = 0x5203;
        protected const ushort SubscribeMsgID = 0x5204;
        protected const ushort UnsubscribeMsgID = 0x5205;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments run Get, GetResp, Subscribe, Unsubscribe, Notify, not the declaration
            /// order. Service repeats the same order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
