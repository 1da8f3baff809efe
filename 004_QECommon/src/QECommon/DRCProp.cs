/*
 * Defines the message IDs of the DRC property and builds its Client and Service from the same six
 * IDs, so both ends agree on them.
 */
namespace QECommon
{
    public class DRCProp : ClientBufferProfilePropUnmanaged<byte, DRCProp>
    {
        protected const ushort GetMsgID = 0x500D;
        protected const ushort SetMsgID = 0x500E;
        protected const ushort NotifyMsgID = 0x500F;
        protected const ushort GetRespMsgID = 0x5010;
        protected const ushort SubscribeMsgID = 0x5011;
        protected const ushort UnsubscribeMsgID = 0x5012;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments go set, get, get response, subscribe, unsubscribe, notify, which is not
            /// the order the constants are declared in.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
