using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// The auto power off time of a HID V3 device in seconds, 0 when it is off.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV3_AUTO_POWER_OFF
    {
        [JsonInclude] public ushort Info;

        public HIDV3_AUTO_POWER_OFF(bool enable, ushort seconds)
        {
            Info = enable ? seconds : (ushort)HIDV3AutoPowerOff.OFF;
        }

        public readonly bool IsEnable()
        {
            return Info != (ushort)HIDV3AutoPowerOff.OFF;
        }

        public readonly uint Seconds()
        {
            return Info;
        }
    }
}
