/*
 * Defines a float property with no set ID, whose five IDs Client and Service pass as get, get
 * response, subscribe, unsubscribe, notify.
 */
namespace QECommon
{
    public class FOTAControllerProgressProp : ClientBufferRPropUnmanaged<float, FOTAControllerProgressProp>
    {
        /// <summary>
        /// These IDs follow those of FOTAControllerStatusProp and come before those of the damage
        /// property.
        /// </summary>
        protected const ushort GetMsgID = 0x4512;
        protected const ushort NotifyMsgID = 0x4513;
        protected const ushort GetRespMsgID = 0x4514;
        protected const ushort SubscribeMsgID = 0x4515;
        protected const ushort UnsubscribeMsgID = 0x4516;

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
