/*
 * LED setting: a packed HIDV2OpenStatus followed by one brightness byte, carried by
 * HIDV2LedBrightnessProp and HIDV2BrightnessProf.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV2_LED_BRIGHTNESS
    {
        [JsonInclude] public HIDV2OpenStatus eState;
        [JsonInclude] public byte BrightNessLevel;
    }
}
