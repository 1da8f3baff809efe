/*
 * Declares the message IDs of a string property that has no set message. Client and Service pass
 * the same five IDs in the same order, so both ends must change together.
 */
namespace QECommon
{
    public class AEFootStepConfigProp : ClientBufferRPropManaged<STRING, AEFootStepConfigProp>
    {
        protected const ushort GetMsgID = 0x5131;
        protected const ushort NotifyMsgID = 0x5132;
        protected const ushort GetRespMsgID = 0x5133;
        protected const ushort SubscribeMsgID = 0x5134;
        protected const ushort UnsubscribeMsgID = 0x5135;

        public class Client : BaseClient
        {
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
