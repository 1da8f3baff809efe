/*
 * Wraps one ModeType value with sequential, unpadded layout and JSON serialization.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon.Nanoleaf
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct MODE_TYPE
    {
        [JsonInclude] public ModeType Value;

        public MODE_TYPE(ModeType value)
        {
            Value = value;
        }
    }
}
