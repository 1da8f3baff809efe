/*
 * Enumerations for the audio-effect side: a band type and the device-control targets, each with an
 * explicit numeric value.
 */
namespace QEAE
{
    public enum AirohaBandType
    {
        /// <summary>
        /// This is the only member and is set to 2, so a zero-initialized AirohaBandType matches no
        /// named member.
        /// </summary>
        AIROHA_TYPE_PEAK = 2,
    }

    public enum AirohaDeviceControlEnum
    {
        LOCAL                   = 0,   /* Control local device only */
        REMOTE                  = 1,   /* Control remote device only */
        LOCAL_RELAY_TO_PARTNER  = 2,   /* Control local device but do relay to partner */
        REMOTE_RELAY_TO_PARTNER = 3,   /* Control remote device but do relay to partner */
        DUAL                    = 4,   /* Control both devices at the same time */
        TWS                     = 5,   /* Control both devices at the same time */
        REMOTE_DUAL             = 6,   /* Device 2 control both devices */
        BTHID                   = 7,   /* Control local device via BT HID mode */
        BTHID_TWS               = 8    /* Control device 1 via BT HID mode */
    };
}
