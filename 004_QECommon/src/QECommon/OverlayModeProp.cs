/*
 * Declares a CONTROL_MODE property on the consecutive IDs 0x7096 to 0x709A, with no Set ID, shared
 * by its nested Client and Service.
 */
namespace QECommon
{
    public class OverlayModeProp : ClientBufferRPropManaged<CONTROL_MODE, OverlayModeProp>
    {
        protected const ushort GetMsgID = 0x7096;
        protected const ushort NotifyMsgID = 0x7097;
        protected const ushort GetRespMsgID = 0x7098;
        protected const ushort SubscribeMsgID = 0x7099;
        protected const ushort UnsubscribeMsgID = 0x709A;

        public class Client : BaseClient
        {
            /// <summary>
            /// The argument order Get, GetResp, Subscribe, Unsubscribe, Notify differs from the
            /// declarations and must match Service.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
