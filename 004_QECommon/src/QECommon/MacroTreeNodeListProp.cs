/*
 * Binds a MACRO_TREE_NODE list to five message IDs. No set ID is passed, so both sides have only
 * get, response, subscribe, unsubscribe and notify IDs.
 */
namespace QECommon
{
    public class MacroTreeNodeListProp : ClientBufferListRPropManaged<MACRO_TREE_NODE, MacroTreeNodeListProp>
    {
        protected const ushort GetMsgID = 0x562B;
        protected const ushort NotifyMsgID = 0x562C;
        protected const ushort GetRespMsgID = 0x562D;
        protected const ushort SubscribeMsgID = 0x562E;
        protected const ushort UnsubscribeMsgID = 0x562F;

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
