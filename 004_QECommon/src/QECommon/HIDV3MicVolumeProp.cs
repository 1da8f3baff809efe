
/*
 * Binds a byte to six consecutive IDs, 12674 to 12679, which Client and Service share, with the
 * Service appending 3076.
 */
namespace QECommon
{
    public class HIDV3MicVolumeProp : HIDV3DevInfoRWNUnmanaged<byte,HIDV3MicVolumeProp>
    {
        protected const ushort GetMsgID = 12674;
        protected const ushort SetMsgID = 12675;
        protected const ushort NotifyMsgID = 12676;
        protected const ushort GetRespMsgID = 12677;
        protected const ushort SubscribeMsgID = 12678;
        protected const ushort UnsubscribeMsgID = 12679;
        
        /// <summary>
        /// The order Set, Get, GetResp, Subscribe, Unsubscribe, Notify differs from the constants'
        /// numbering.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3076) { }
        }        
    }
}
