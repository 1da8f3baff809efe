
/*
 * Binds a HIDV3_EQ_INFO value to the single set ID 12709; the Client passes only that ID, and the
 * Service also passes 3586.
 */
namespace QECommon
{
    public class HIDV3EQInfoProp : HIDV3DevInfoWNManaged<HIDV3_EQ_INFO, HIDV3EQInfoProp>
    {
        protected const ushort SetMsgID = 12709;
        public class Client : BaseClient
        {
            public Client() : base(SetMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(SetMsgID, 3586) { }
        }
    }
}
