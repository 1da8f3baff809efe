namespace QECommon
{
    public class Lighting2DataUpdateProp : ServiceListenedPropManaged<LIGHTING2_DATA, Lighting2DataUpdateProp>
    {
        protected const ushort SetMsgID = 0x561F;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID) { }
        }
    }
}
