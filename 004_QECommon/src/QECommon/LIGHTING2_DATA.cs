using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct LIGHTING2_DATA
    {
        [JsonInclude] public HIDV3LEDGroup Group;
        [JsonInclude] public HIDV3LEDEffect Effect;
        [JsonInclude] public uint Color;
        [JsonInclude] public byte AnimationSpeed;
        [JsonInclude] public byte Brightness;

        public LIGHTING2_DATA(HIDV3LEDGroup group, HIDV3LEDEffect effect, uint color, byte animationSpeed, byte brightness)
        {
            Group = group;
            Effect = effect;
            Color = color;
            AnimationSpeed = animationSpeed;
            Brightness = brightness;
        }
    }
}
