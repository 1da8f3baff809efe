using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon.Nanoleaf
{
    /// <summary>
    /// One color of a lighting preset and how many panels show it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct GCL_KEY_FRAME
    {
        [JsonInclude] public uint Index;
        [JsonInclude] public uint Count;
        [JsonInclude] public uint Value;

        public GCL_KEY_FRAME(uint index, uint count, uint value)
        {
            Index = index;
            Count = count;
            Value = value;
        }
    }
}
