/*
 * SotaModeProp is typed on SOTAMode with the managed profile buffer base. It defines six
 * consecutive ids, 0x6828 to 0x682D, which Client and Service both pass to their bases.
 */
namespace QECommon
{
    public class SotaModeProp : ClientBufferProfilePropManaged<SOTAMode, SotaModeProp>
    {
        protected const ushort GetMsgID = 0x6828;
        protected const ushort SetMsgID = 0x6829;
        protected const ushort NotifyMsgID = 0x682A;
        protected const ushort GetRespMsgID = 0x682B;
        protected const ushort SubscribeMsgID = 0x682C;
        protected const ushort UnsubscribeMsgID = 0x682D;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments run Set, Get, GetResp, Subscribe, Unsubscribe, Notify, not the declaration
            /// order. Service uses the same order.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
