/*
 * Holds one ColorID in a packed one-field struct; ToByte casts it to byte, keeping only the low 8
 * bits.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct DEVICE_COLOR_ID
    {
        [JsonInclude] public ColorID eValue;

        public readonly byte ToByte()
        {
            return (byte)eValue;
        }
    }
}
