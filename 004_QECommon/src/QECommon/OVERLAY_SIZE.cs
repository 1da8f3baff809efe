using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OVERLAY_SIZE
    {
        [JsonInclude] public float Size;

        /// <summary>
        /// Whether the size is one of the OverlaySize gears (a percentage there, a fraction here).
        /// </summary>
        public static bool IsValidSize(float size)
        {
            return Enum.GetValues<OverlaySize>().Any(gear => Math.Abs((int)gear / 100f - size) < 0.001f);
        }

        public static bool Valid(OverlaySize size)
        {
            return Enum.IsDefined(size);
        }
    }
}
