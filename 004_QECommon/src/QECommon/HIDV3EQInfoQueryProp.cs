
/*
 * Binds a byte to the set ID 12708, directly below HIDV3EQInfoProp's 12709, and the Service adds
 * 3585 after it.
 */
namespace QECommon
{
    public class HIDV3EQInfoQueryProp : HIDV3DevInfoWUnmanaged<byte, HIDV3EQInfoQueryProp>
    {
        protected const ushort SetMsgID = 12708;
        public class Client : BaseClient
        {
            public Client() : base(SetMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(SetMsgID, 3585) { }
        }
    }
}
