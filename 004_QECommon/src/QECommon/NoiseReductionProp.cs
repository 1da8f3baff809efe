/*
 * Binds NOISEREDUCTION_LEVEL, the type NoiseReductionProf also stores, to the six consecutive
 * message IDs 0x5007 to 0x500C; Client and Service pass identical IDs.
 */
namespace QECommon
{
    public class NoiseReductionProp : ClientBufferProfilePropManaged<NOISEREDUCTION_LEVEL, NoiseReductionProp>
    {
        protected const ushort GetMsgID = 0x5007;
        protected const ushort SetMsgID = 0x5008;
        protected const ushort NotifyMsgID = 0x5009;
        protected const ushort GetRespMsgID = 0x500A;
        protected const ushort SubscribeMsgID = 0x500B;
        protected const ushort UnsubscribeMsgID = 0x500C;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments go in the order Set, Get, GetResp, Subscribe, Unsubscribe, Notify, which
            /// differs from the declaration order; keep it when editing.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
