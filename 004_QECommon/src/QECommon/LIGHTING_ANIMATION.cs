using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// The animation head of one LED group, as the HID report carries it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct LIGHTING_ANIMATION
    {
        [JsonInclude] public LEDGroup eLedGroup;
        [JsonInclude] public byte AnimationSpeed;
        [JsonInclude] public byte KeyFramesCount;
    }
}
