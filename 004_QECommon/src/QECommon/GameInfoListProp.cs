/*
 * Read-only buffered prop holding a GAME_INFO_LIST under 0x4561 to 0x4565. The constructors pass
 * get, get response, subscribe, unsubscribe and notify in that order, not in the order the
 * constants are declared.
 */
namespace QECommon
{
    public class GameInfoListProp : ClientBufferRPropManaged<GAME_INFO_LIST, GameInfoListProp>
    {
        protected const ushort GetMsgID = 0x4561;
        protected const ushort NotifyMsgID = 0x4562;
        protected const ushort GetRespMsgID = 0x4563;
        protected const ushort SubscribeMsgID = 0x4564;
        protected const ushort UnsubscribeMsgID = 0x4565;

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
