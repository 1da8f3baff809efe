/*
 * Six bytes, a battery level and a charging status each for left, right and case; Pack = 1 makes
 * the struct exactly six bytes in that order.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct BATTERY_STATUS_DATA
    {
        [JsonInclude] public byte BatteryLevelL;
        [JsonInclude] public byte ChargingStatusL;
        [JsonInclude] public byte BatteryLevelR;
        [JsonInclude] public byte ChargingStatusR;
        [JsonInclude] public byte BatteryLevelCase;
        [JsonInclude] public byte ChargingStatusCase;
    }
}
