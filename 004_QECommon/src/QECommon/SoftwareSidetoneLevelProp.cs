/*
 * SoftwareSidetoneLevelProp uses the managed profile buffer base with SIDETONE_LEVEL, unlike
 * SidetoneLevelProp. It defines six consecutive ids, 0x5014 to 0x5019, shared by Client and
 * Service.
 */
namespace QECommon
{
    public class SoftwareSidetoneLevelProp : ClientBufferProfilePropManaged<SIDETONE_LEVEL, SoftwareSidetoneLevelProp>
    {
        protected const ushort GetMsgID = 0x5014;
        protected const ushort SetMsgID = 0x5015;
        protected const ushort NotifyMsgID = 0x5016;
        protected const ushort GetRespMsgID = 0x5017;
        protected const ushort SubscribeMsgID = 0x5018;
        protected const ushort UnsubscribeMsgID = 0x5019;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments run Set, Get, GetResp, Subscribe, Unsubscribe, Notify, not the declaration
            /// order. Service keeps the same order.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
