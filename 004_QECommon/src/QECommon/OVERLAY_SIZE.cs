using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OVERLAY_SIZE
    {
        [JsonInclude] public float Size;

        public const float MIN_SIZE = 0.5f;
        public const float MAX_SIZE = 1.0f;

        public static bool IsValidSize(float size)
        {
            return size >= MIN_SIZE && size <= MAX_SIZE;
        }
    }
}
