using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// One key frame of a lighting animation, as the HID report carries it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct LIGHTING_KEY_FRAME
    {
        [JsonInclude] public LEDGroup eLedGroup;
        [JsonInclude] public byte KeyFrameID;
        [JsonInclude] public byte RValue;
        [JsonInclude] public byte GValue;
        [JsonInclude] public byte BValue;
        [JsonInclude] public LightingEffect Effect;
        [JsonInclude] public byte StartSegment;

        public LIGHTING_KEY_FRAME(LEDGroup group, byte keyFrameID, byte r, byte g, byte b, LightingEffect effect, byte startSegment)
        {
            eLedGroup = group;
            KeyFrameID = keyFrameID;
            RValue = r;
            GValue = g;
            BValue = b;
            Effect = effect;
            StartSegment = startSegment;
        }

        public readonly bool IsEqual(in LIGHTING_KEY_FRAME other)
        {
            return this.Equals(other);
        }
    }
}
