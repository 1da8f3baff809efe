/*
 * Declares the five message ids of a readable SOTAConfig property and hands them to the Client and
 * Service bases in the same order.
 */
namespace QECommon
{
    public class SotaStatusProp : ClientBufferRPropManaged<SOTAConfig, SotaStatusProp>
    {
        protected const ushort GetMsgID = 0x6801;
        protected const ushort NotifyMsgID = 0x6802;
        protected const ushort GetRespMsgID = 0x6803;
        protected const ushort SubscribeMsgID = 0x6804;
        protected const ushort UnsubscribeMsgID = 0x6805;

        public class Client : BaseClient
        {
            /// <summary>
            /// The arguments run Get, GetResp, Subscribe, Unsubscribe, Notify, which is not their
            /// numeric order, and Service repeats exactly this order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
