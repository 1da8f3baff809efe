namespace QECommon
{
    public class HeartbeatProp : HIDV1OperatorOUnmanaged<byte, HeartbeatProp>
    {
        protected const ushort SetMsgID = 0x201F;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, 0xD1) { }
        }
    }
}
