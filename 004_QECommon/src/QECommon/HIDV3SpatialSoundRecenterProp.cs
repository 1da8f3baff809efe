
/*
 * Binds a HIDV3_OPERATION_STATUS value to the single set ID 12632, which sits between the blocks
 * of HIDV3SidetoneProp and HIDV3BTConnectionStatusProp; the Service adds 45.
 */
namespace QECommon
{
    public class HIDV3SpatialSoundRecenterProp : HIDV3DevInfoWNUnmanaged<HIDV3_OPERATION_STATUS, HIDV3SpatialSoundRecenterProp>
    {
        protected const ushort SetMsgID = 12632;
        public class Client : BaseClient
        {
            public Client() : base(SetMsgID) { }
        }
        public class Service : BaseService
        {
            public Service() : base(SetMsgID, 45) { }
        }
    }
}
