
/*
 * Maps a one-byte value onto five consecutive message IDs, 12648 to 12652, which Client and
 * Service share; only the Service appends a trailing 61.
 */
namespace QECommon
{
    public class HIDV3AudioSignalDetectProp : HIDV3DevInfoRNUnmanaged<byte,HIDV3AudioSignalDetectProp>
    {
        protected const ushort GetMsgID = 12648;
        protected const ushort NotifyMsgID = 12649;
        protected const ushort GetRespMsgID = 12650;
        protected const ushort SubscribeMsgID = 12651;
        protected const ushort UnsubscribeMsgID = 12652;
        /// <summary>
        /// Arguments run Get, GetResp, Subscribe, Unsubscribe, Notify rather than in numeric order,
        /// so Notify (12649) is passed last.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 61) { }
        }
    }
}
