/*
 * Binds a MACRO_ITEM list to five message IDs. No set ID is passed, so both sides have only get,
 * response, subscribe, unsubscribe and notify IDs.
 */
namespace QECommon
{
    public class MacroItemListProp : ClientBufferListRPropManaged<MACRO_ITEM, MacroItemListProp>
    {
        protected const ushort GetMsgID = 0x5626;
        protected const ushort NotifyMsgID = 0x5627;
        protected const ushort GetRespMsgID = 0x5628;
        protected const ushort SubscribeMsgID = 0x5629;
        protected const ushort UnsubscribeMsgID = 0x562A;

        public class Client : BaseClient
        {
            /// <summary>
            /// Order is Get, GetResp, Subscribe, Unsubscribe, Notify; Service must pass the same.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
