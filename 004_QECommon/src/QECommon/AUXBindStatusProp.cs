namespace QECommon
{
    public class AUXBindStatusProp : OnlyProfilePropManaged<AUX_BIND, AUXBindStatusProp>
    {
        protected const ushort GetMsgID = 0x1504;
        protected const ushort SetMsgID = 0x1505;
        protected const ushort GetRespMsgID = 0x1506;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID, GetMsgID, GetRespMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, GetMsgID, GetRespMsgID) { }
        }
    }
}
