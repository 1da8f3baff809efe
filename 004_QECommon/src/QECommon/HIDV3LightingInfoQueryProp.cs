
/*
 * Binds a byte to the set ID 12706, just below HIDV3LightingInfoProp's 12707; the Client passes
 * only the ID, and the Service adds 3329.
 */
namespace QECommon
{
    public class HIDV3LightingInfoQueryProp : HIDV3DevInfoWUnmanaged<byte, HIDV3LightingInfoQueryProp>
    {
        protected const ushort SetMsgID = 12706;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID)
            {
            }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, 3329)
            {
            }
        }
    }
}
