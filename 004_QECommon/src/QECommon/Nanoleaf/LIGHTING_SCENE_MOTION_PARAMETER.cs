/*
 * One motion parameter: its type and its value as a string, carried as JSON or through
 * FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon.Nanoleaf
{
    /// <summary>
    /// Sequential layout with Pack 1 fixes the field order with no padding; inserting or reordering
    /// fields changes that layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct LIGHTING_SCENE_MOTION_PARAMETER : ICustomMarshalType<LIGHTING_SCENE_MOTION_PARAMETER>
    {
        [JsonInclude] public MotionParameterType Type;
        [JsonInclude] public string Value;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly LIGHTING_SCENE_MOTION_PARAMETER UnmarshalValue(ref nint p) => FieldMarshaler.Read<LIGHTING_SCENE_MOTION_PARAMETER>(ref p);
    }
}
