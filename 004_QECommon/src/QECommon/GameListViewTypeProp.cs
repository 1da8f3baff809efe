/*
 * Read-write buffered prop holding one byte under 0x4536 to 0x453B, laid out like
 * GameChatBalanceProp. The constructors pass set first, then get, get response, subscribe,
 * unsubscribe and notify, so the argument order, not the declaration order, decides each ID's
 * role.
 */
namespace QECommon
{
    public class GameListViewTypeProp : ClientBufferPropUnmanaged<byte, GameListViewTypeProp>
    {
        protected const ushort GetMsgID = 0x4536;
        protected const ushort SetMsgID = 0x4537;
        protected const ushort NotifyMsgID = 0x4538;
        protected const ushort GetRespMsgID = 0x4539;
        protected const ushort SubscribeMsgID = 0x453A;
        protected const ushort UnsubscribeMsgID = 0x453B;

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
