/*
 * A motion type, a parameter type and a string value, carried as JSON or through FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon.Nanoleaf
{
    /// <summary>
    /// Sequential layout with Pack 1 fixes the field order with no padding; changing the fields
    /// changes that layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct UPDATE_MOTION_CONFIG : ICustomMarshalType<UPDATE_MOTION_CONFIG>
    {
        [JsonInclude] public MotionType MotionType;
        [JsonInclude] public MotionParameterType Type;
        [JsonInclude] public string Value;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly UPDATE_MOTION_CONFIG UnmarshalValue(ref nint p) => FieldMarshaler.Read<UPDATE_MOTION_CONFIG>(ref p);
    }
}
