/*
 * Firmware version as three packed bytes in the order major, minor, revision, so the struct is
 * exactly three bytes long with no padding.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV2_FIRMWARE_VERSION
    {
        [JsonInclude] public byte Major;
        [JsonInclude] public byte Minor;
        [JsonInclude] public byte Revision;
    }
}
