using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HX_HEAD_SIZE_DATA
    {
        [JsonInclude] public float HeadSize;
        [JsonInclude] public HXHeadSizeType eHeadSizeType;
    }
}
