using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct CARD_INFO
    {
        [JsonInclude] public int Row;
        [JsonInclude] public int Column;
        [JsonInclude] public int Width;
        [JsonInclude] public int Height;
        [JsonInclude] public CARD_TYPE Type;
    }
}
