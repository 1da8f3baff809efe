/*
 * Gives the byte buffer property five consecutive message IDs, 0x6013 to 0x6017, with no set
 * message, and builds its Client and Service from the same set.
 */
namespace QECommon
{
    public class AcountSupportStateProp : ClientBufferRPropUnmanaged<byte, AcountSupportStateProp>
    {
        protected const ushort GetMsgID = 0x6013;
        protected const ushort NotifyMsgID = 0x6014;
        protected const ushort GetRespMsgID = 0x6015;
        protected const ushort SubscribeMsgID = 0x6016;
        protected const ushort UnsubscribeMsgID = 0x6017;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments run Get, GetResp, Subscribe, Unsubscribe, Notify, which is not the order
            /// the constants are declared in.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
