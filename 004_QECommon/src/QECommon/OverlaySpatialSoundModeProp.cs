/*
 * Declares a SPATIAL_SOUND_MODE property on the consecutive IDs 0x7053 to 0x7057, with no Set ID,
 * shared by the nested Client and Service.
 */
namespace QECommon
{
    public class OverlaySpatialSoundModeProp : ClientBufferRPropManaged<SPATIAL_SOUND_MODE, OverlaySpatialSoundModeProp>
    {
        protected const ushort GetMsgID = 0x7053;
        protected const ushort NotifyMsgID = 0x7054;
        protected const ushort GetRespMsgID = 0x7055;
        protected const ushort SubscribeMsgID = 0x7056;
        protected const ushort UnsubscribeMsgID = 0x7057;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order Get, GetResp, Subscribe, Unsubscribe, Notify differs from the declaration
            /// order and must match Service.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
