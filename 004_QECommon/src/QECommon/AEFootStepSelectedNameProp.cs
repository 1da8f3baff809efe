/*
 * Declares the six message IDs of a STRING property with get, set and notify. Client and Service
 * give them to their bases in the same order, set first and notify last rather than as declared,
 * so edits must reach both.
 */
namespace QECommon
{
    public class AEFootStepSelectedNameProp : ClientBufferPropManaged<STRING, AEFootStepSelectedNameProp>
    {
        protected const ushort GetMsgID = 0x5136;
        protected const ushort SetMsgID = 0x5137;
        protected const ushort NotifyMsgID = 0x5138;
        protected const ushort GetRespMsgID = 0x5139;
        protected const ushort SubscribeMsgID = 0x513A;
        protected const ushort UnsubscribeMsgID = 0x513B;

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
