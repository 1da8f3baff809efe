using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// The battery of a HID V3 device: the high bit is the charging flag, the rest the percentage.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV3_DEVICE_BATTERY_STATUS
    {
        [JsonInclude] public byte Info;

        private const byte CHARGING_FLAG = 0x80;

        public readonly bool IsCharging()
        {
            return (Info & CHARGING_FLAG) != 0;
        }

        public readonly byte BatteryPercentage()
        {
            return (byte)(Info & ~CHARGING_FLAG);
        }
    }
}
