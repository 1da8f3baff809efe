/*
 * Declares an OVERLAY_SIZE property on six consecutive IDs, 0x7007 to 0x700C, including a Set ID;
 * OverlaySizeProf covers the same value type as profile ID 183.
 */
namespace QECommon
{
    public class OverlaySizeProp : ClientBufferProfilePropManaged<OVERLAY_SIZE, OverlaySizeProp>
    {
        protected const ushort GetMsgID = 0x7007;
        protected const ushort SetMsgID = 0x7008;
        protected const ushort NotifyMsgID = 0x7009;
        protected const ushort GetRespMsgID = 0x700A;
        protected const ushort SubscribeMsgID = 0x700B;
        protected const ushort UnsubscribeMsgID = 0x700C;

        public class Client : BaseClient
        {
            /// <summary>
            /// Set is passed before Get although it is declared after it, and Service uses the
            /// identical order.
            /// </summary>
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
