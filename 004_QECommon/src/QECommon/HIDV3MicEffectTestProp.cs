
/*
 * Binds a byte to IDs 12686 to 12691, directly after HIDV3MicEffectProp's block; the Service
 * repeats the Client's six IDs and appends 3078.
 */
namespace QECommon
{
    public class HIDV3MicEffectTestProp : HIDV3DevInfoRWNUnmanaged<byte,HIDV3MicEffectTestProp>
    {
        protected const ushort GetMsgID = 12686;
        protected const ushort SetMsgID = 12687;
        protected const ushort NotifyMsgID = 12688;
        protected const ushort GetRespMsgID = 12689;
        protected const ushort SubscribeMsgID = 12690;
        protected const ushort UnsubscribeMsgID = 12691;
        /// <summary>
        /// Set (12687) leads and Notify (12688) trails in the argument list, regardless of their
        /// numeric order.
        /// </summary>
        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID, 3078) { }
        }      
    }
}
