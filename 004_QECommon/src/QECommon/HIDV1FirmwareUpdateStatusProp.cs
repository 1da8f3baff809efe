/*
 * Service-only prop for FIRMWARE_UPDATE_STATUS on the same three-code base as the find-my-device
 * prop, passing 0xCA, 0xCB and 0x22.
 */
namespace QECommon
{
    public class HIDV1FirmwareUpdateStatusProp : HIDV1OperatorLocalRWNUnmanaged<FIRMWARE_UPDATE_STATUS, HIDV1FirmwareUpdateStatusProp>
    {
        public class Service : HIDV1OperatorLocalRWNUnmanaged<FIRMWARE_UPDATE_STATUS, HIDV1FirmwareUpdateStatusProp>.BaseService
        {
            public Service() : base(0xCA, 0xCB, 0x22) { }
        }
    }
}
