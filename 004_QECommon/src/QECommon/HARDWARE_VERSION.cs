using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// The hardware version a HID V1 device reports; a report that answers proves the device is there.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HARDWARE_VERSION
    {
        [JsonInclude] public byte Major;
        [JsonInclude] public byte Minor;
    }
}
