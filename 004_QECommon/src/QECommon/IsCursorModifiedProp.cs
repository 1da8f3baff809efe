namespace QECommon
{
    public class IsCursorModifiedProp : ServiceListenedCPPropUnmanaged<byte, IsCursorModifiedProp>
    {
        protected const ushort CommandMsgID = 0x671A;

        public class Client : BaseClient
        {
            public Client() : base(CommandMsgID) { }
        }

        public class Service : BaseService
        {
            public Service() : base(CommandMsgID) { }
        }
    }
}
