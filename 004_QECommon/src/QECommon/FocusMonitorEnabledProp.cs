/*
 * Gives the FOCUS_SOURCE_INFO list five message IDs, for get, get reply, subscribe, unsubscribe
 * and notify, with none for set; Client and Service pass them to their bases in one order so both
 * ends match.
 */
namespace QECommon
{
    public class FocusMonitorEnabledProp : ClientBufferListRPropManaged<FOCUS_SOURCE_INFO, FocusMonitorEnabledProp>
    {
        protected const ushort GetMsgID = 0x6018;
        protected const ushort NotifyMsgID = 0x6019;
        protected const ushort GetRespMsgID = 0x601A;
        protected const ushort SubscribeMsgID = 0x601B;
        protected const ushort UnsubscribeMsgID = 0x601C;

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
