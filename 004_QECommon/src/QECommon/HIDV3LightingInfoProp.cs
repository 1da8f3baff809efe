
/*
 * Binds a HIDV3_LIGHTING_INFO value to the single set ID 12707; the Client passes that ID, and the
 * Service passes it together with 3330.
 */
namespace QECommon
{
    public class HIDV3LightingInfoProp : HIDV3DevInfoWManaged<HIDV3_LIGHTING_INFO, HIDV3LightingInfoProp>
    {
        protected const ushort SetMsgID = 12707;

        public class Client : BaseClient
        {
            public Client() : base(SetMsgID)
            {
            }
        }

        public class Service : BaseService
        {
            public Service() : base(SetMsgID, 3330)
            {
            }
        }
    }
}
