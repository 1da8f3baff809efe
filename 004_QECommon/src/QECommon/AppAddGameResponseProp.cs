namespace QECommon
{
    public class AppAddGameResponseProp : ClientListenedCPPropManaged<GAME_INFO, AppAddGameResponseProp>
    {
        protected const ushort CommandMsgID = 0x4547;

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
