/*
 * Packed struct pairing a byte Reminder with a ProfileSwitchStatus. Pack = 1 leaves no padding
 * after the byte.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct SWITCH_PROFILE_REMINDER
    {
        [JsonInclude] public byte Reminder;
        [JsonInclude] public ProfileSwitchStatus Status;
    }
}
