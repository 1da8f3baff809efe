/*
 * Binds NOISEGATE_LEVEL, the type NoiseGateProf also stores, to the six consecutive message IDs
 * 0x5001 to 0x5006; Client and Service pass identical IDs.
 */
namespace QECommon
{
    public class NoiseGateProp : ClientBufferProfilePropManaged<NOISEGATE_LEVEL, NoiseGateProp>
    {
        protected const ushort GetMsgID = 0x5001;
        protected const ushort SetMsgID = 0x5002;
        protected const ushort NotifyMsgID = 0x5003;
        protected const ushort GetRespMsgID = 0x5004;
        protected const ushort SubscribeMsgID = 0x5005;
        protected const ushort UnsubscribeMsgID = 0x5006;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments go in the order Set, Get, GetResp, Subscribe, Unsubscribe, Notify, which
            /// differs from the declaration order; keep it.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
