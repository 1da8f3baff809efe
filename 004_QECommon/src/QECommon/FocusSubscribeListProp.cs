/*
 * Gives the FOCUS_SUBSCRIBE_INFO list five message IDs, for get, get reply, subscribe, unsubscribe
 * and notify, with none for set; Client and Service pass them to their bases in one order so both
 * ends match.
 */
namespace QECommon
{
    public class FocusSubscribeListProp : ClientBufferListRPropManaged<FOCUS_SUBSCRIBE_INFO, FocusSubscribeListProp>
    {
        protected const ushort GetMsgID = 0x601D;
        protected const ushort NotifyMsgID = 0x601E;
        protected const ushort GetRespMsgID = 0x601F;
        protected const ushort SubscribeMsgID = 0x6020;
        protected const ushort UnsubscribeMsgID = 0x6021;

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
