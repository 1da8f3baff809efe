/*
 * Gives the ACCOUNT_USER_INFO buffer property five consecutive message IDs, 0x6006 to 0x600A, with
 * no set message, and builds its Client and Service from the same set.
 */
namespace QECommon
{
    public class AccountUserInfoProp : ClientBufferRPropManaged<ACCOUNT_USER_INFO, AccountUserInfoProp>
    {
        protected const ushort GetMsgID = 0x6006;
        protected const ushort NotifyMsgID = 0x6007;
        protected const ushort GetRespMsgID = 0x6008;
        protected const ushort SubscribeMsgID = 0x6009;
        protected const ushort UnsubscribeMsgID = 0x600A;

        public class Client : BaseClient
        {
            /// <summary>
            /// Notify goes last in the argument list, even though it is the second ID in number
            /// order.
            /// </summary>
            public Client() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(GetMsgID, GetRespMsgID, SubscribeMsgID, UnsubscribeMsgID, NotifyMsgID) { }
        }
    }
}
