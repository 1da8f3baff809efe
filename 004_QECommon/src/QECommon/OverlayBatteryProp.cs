/*
 * Binds BATTERY_STATUS to the five consecutive message IDs 0x7062 to 0x7066, with no Set ID
 * declared or passed; Client and Service pass identical IDs.
 */
namespace QECommon
{
    public class OverlayBatteryProp : ClientBufferRPropManaged<BATTERY_STATUS, OverlayBatteryProp>
    {
        protected const ushort GetMsgID = 0x7062;
        protected const ushort NotifyMsgID = 0x7063;
        protected const ushort GetRespMsgID = 0x7064;
        protected const ushort SubscribeMsgID = 0x7065;
        protected const ushort UnsubscribeMsgID = 0x7066;

        public class Client : BaseClient
        {
            /// <summary>
            /// The order is Get, GetResp, Subscribe, Unsubscribe, Notify, although Notify is
            /// declared before GetResp.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
