/*
 * Gives the AE_SPATIAL_SOUND_TYPE buffer property six consecutive message IDs, 0x511F to 0x5124,
 * and builds its Client and Service from that one set, so both use matching numbers.
 */
namespace QECommon
{
    public class AESpatialSoundTypeProp : ClientBufferPropManaged<AE_SPATIAL_SOUND_TYPE, AESpatialSoundTypeProp>
    {
        protected const ushort GetMsgID = 0x511F;
        protected const ushort SetMsgID = 0x5120;
        protected const ushort NotifyMsgID = 0x5121;
        protected const ushort GetRespMsgID = 0x5122;
        protected const ushort SubscribeMsgID = 0x5123;
        protected const ushort UnsubscribeMsgID = 0x5124;

        public class Client : BaseClient
        {
            /// <summary>
            /// Arguments follow the base constructor's order, Set before Get and Notify last, which
            /// is not the order the constants are declared in.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
