/*
 * Declares the six message IDs of an AE_SCENE_TYPE property with get, set and notify. Client and
 * Service use one shared order for their bases, set first and notify last, unlike the declared
 * order, so both sides must match.
 */
namespace QECommon
{
    public class AESceneTypeProp : ClientBufferPropManaged<AE_SCENE_TYPE, AESceneTypeProp>
    {
        protected const ushort GetMsgID = 0x5125;
        protected const ushort SetMsgID = 0x5126;
        protected const ushort NotifyMsgID = 0x5127;
        protected const ushort GetRespMsgID = 0x5128;
        protected const ushort SubscribeMsgID = 0x5129;
        protected const ushort UnsubscribeMsgID = 0x512A;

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
