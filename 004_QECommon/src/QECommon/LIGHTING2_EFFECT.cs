using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct LIGHTING2_EFFECT
    {
        [JsonInclude] public HIDV3LEDGroup Group;
        [JsonInclude] public HIDV3LEDEffect Effect;

        public LIGHTING2_EFFECT(HIDV3LEDGroup group, HIDV3LEDEffect effect)
        {
            Group = group;
            Effect = effect;
        }
    }
}
