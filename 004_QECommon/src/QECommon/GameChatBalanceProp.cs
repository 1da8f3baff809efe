/*
 * Read-write buffered prop holding a single byte under six consecutive IDs, 0x104C to 0x1051. Both
 * constructors pass the set ID first, then get, get response, subscribe, unsubscribe and notify,
 * so reordering the arguments changes which ID plays which part.
 */
namespace QECommon
{
    public class GameChatBalanceProp : ClientBufferPropUnmanaged<byte, GameChatBalanceProp>
    {
        protected const ushort GetMsgID = 0x104C;
        protected const ushort SetMsgID = 0x104D;
        protected const ushort NotifyMsgID = 0x104E;
        protected const ushort GetRespMsgID = 0x104F;
        protected const ushort SubscribeMsgID = 0x1050;
        protected const ushort UnsubscribeMsgID = 0x1051;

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
