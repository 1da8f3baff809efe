using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct LIGHTING_PARAMETER : ICustomMarshalType<LIGHTING_PARAMETER>
    {
        [JsonInclude] public LIGHTING_ANIMATION LightAnimation;
        [JsonInclude] public int DataCount;
        [JsonInclude] public LIGHTING_KEY_FRAME[] KeyFrames;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly LIGHTING_PARAMETER UnmarshalValue(ref nint p) => FieldMarshaler.Read<LIGHTING_PARAMETER>(ref p);

        public LIGHTING_PARAMETER(LEDGroup group, byte animationSpeed, LIGHTING_KEY_FRAME[] keyFrames)
        {
            LightAnimation = new LIGHTING_ANIMATION { eLedGroup = group, AnimationSpeed = animationSpeed, KeyFramesCount = (byte)keyFrames.Length };
            DataCount = keyFrames.Length;
            KeyFrames = keyFrames;
        }
    }
}
