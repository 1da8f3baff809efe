
/*
 * Binds HIDV3_FEATURE_RAW_DATA to the single set ID 12715, with no get or notify IDs; the Client
 * passes that ID alone and the Service adds 3711.
 */
namespace QECommon
{
    public class HIDV3EQCurveProp : HIDV3DevInfoWManaged<HIDV3_FEATURE_RAW_DATA, HIDV3EQCurveProp>
    {
        protected const ushort SetMsgID = 12715;
        public class Client : BaseClient
        {
            public Client() : base(SetMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(SetMsgID, 3711) { }
        }
    }
}
