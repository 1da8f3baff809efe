/*
 * Holds a three-part firmware version and gives it as text or as one integer.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct FIRMWARE_VERSION
    {
        [JsonInclude] public byte Major;
        [JsonInclude] public byte Minor;
        [JsonInclude] public byte Revision;

        public readonly string FullVersion()
        {
            return $"{Major}.{Minor}.{Revision}";
        }

        public readonly int MaxVersion()
        {
            // For example, 1.2.3 gives 0x010203, which is 66051, so the order of the integers
            // follows the order of the versions.
            return (Major << 16) | (Minor << 8) | Revision;
        }
    }
}
