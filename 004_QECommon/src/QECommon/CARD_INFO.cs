/*
 * Places one card on a layout grid by row and column with a width and height, plus its type, in a
 * packed layout that JSON also includes.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct CARD_INFO
    {
        [JsonInclude] public uint Row;
        [JsonInclude] public uint Column;
        [JsonInclude] public uint Width;
        [JsonInclude] public uint Height;
        [JsonInclude] public CARD_TYPE Type;
    }
}
