namespace QECommon
{
    public class Lighting2DataListProp : ClientBufferListRPropManaged<LIGHTING2_DATA, Lighting2DataListProp>
    {
        protected const ushort GetMsgID = 0x561A;
        protected const ushort NotifyMsgID = 0x561B;
        protected const ushort GetRespMsgID = 0x561C;
        protected const ushort SubscribeMsgID = 0x561D;
        protected const ushort UnsubscribeMsgID = 0x561E;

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
