/*
 * Gives FIND_MY_DEVICE six message IDs, for set, get, get reply, subscribe, unsubscribe and
 * notify; Client and Service pass them to their ClientBufferPropUnmanaged bases in one order, so
 * both ends use matching IDs.
 */
namespace QECommon
{
    public class FindMyDeviceProp : ClientBufferPropUnmanaged<FIND_MY_DEVICE, FindMyDeviceProp>
    {
        protected const ushort GetMsgID = 0x1058;
        protected const ushort SetMsgID = 0x1059;
        protected const ushort NotifyMsgID = 0x105A;
        protected const ushort GetRespMsgID = 0x105B;
        protected const ushort SubscribeMsgID = 0x105C;
        protected const ushort UnsubscribeMsgID = 0x105D;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
