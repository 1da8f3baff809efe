/*
 * Declares the six message IDs of an int property with get, set and notify. Client and Service
 * pass them to their bases in the same order, set first and notify last, which differs from the
 * declared order. Both ends must change together.
 */
namespace QECommon
{
    public class AEFootStepEnableProp : ClientBufferPropUnmanaged<int, AEFootStepEnableProp>
    {
        protected const ushort GetMsgID = 0x513C;
        protected const ushort SetMsgID = 0x513D;
        protected const ushort NotifyMsgID = 0x513E;
        protected const ushort GetRespMsgID = 0x513F;
        protected const ushort SubscribeMsgID = 0x5140;
        protected const ushort UnsubscribeMsgID = 0x5141;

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
