/*
 * Three byte values, RValue, GValue and BValue, laid out in that order with no padding and
 * serialized to JSON.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct MICROPHONE_LEVEL_VISUALIZATION
    {
        [JsonInclude] public byte RValue;
        [JsonInclude] public byte GValue;
        [JsonInclude] public byte BValue;
    }
}
