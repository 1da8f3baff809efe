/*
 * Declares the six message IDs of a uint property with get, set and notify. Client and Service
 * hand them to their bases in one shared order, set first and notify last, so any change must
 * reach both sides.
 */
namespace QECommon
{
    public class AEFootStepPercentProp : ClientBufferPropUnmanaged<uint, AEFootStepPercentProp>
    {
        protected const ushort GetMsgID = 0x5142;
        protected const ushort SetMsgID = 0x5143;
        protected const ushort NotifyMsgID = 0x5144;
        protected const ushort GetRespMsgID = 0x5145;
        protected const ushort SubscribeMsgID = 0x5146;
        protected const ushort UnsubscribeMsgID = 0x5147;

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
