/*
 * Lighting of one LED group: group, group state, effect, colour, animation speed and brightness,
 * packed in declaration order. Unlike HIDV3_LIGHTING_INFO, it has no custom marshal methods.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct HIDV3_LIGHTING_INFO_V2
    {
        [JsonInclude] public HIDV3LEDGroup Group;
        [JsonInclude] public HIDV3LEDGroupState GroupState;
        [JsonInclude] public HIDV3LEDEffect Effect;
        [JsonInclude] public byte R;
        [JsonInclude] public byte G;
        [JsonInclude] public byte B;
        [JsonInclude] public byte AnimationSpeed;
        [JsonInclude] public byte Brightness;
    }
}
