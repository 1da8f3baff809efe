/*
 * Packed case battery reading: a HIDV2BatteryStatus followed by one byte, the value that
 * HIDV2CaseBatteryInfoProp carries.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV2_CASE_BATTERY_INFO
    {
        [JsonInclude] public HIDV2BatteryStatus eState;
        [JsonInclude] public byte Presents;
    }
}
