/*
 * One macro step: a type tag with integer, string and string-array payloads. It is serialized to
 * JSON and marshaled through FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// Sequential layout with Pack 1 keeps the fields in declaration order with no padding, so
    /// reordering or inserting fields changes that layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct MACRO_ACTION : ICustomMarshalType<MACRO_ACTION>
    {
        /// <summary>
        /// JsonInclude makes System.Text.Json serialize these public fields, which it skips by
        /// default.
        /// </summary>
        [JsonInclude] public MacroActionType Type;
        [JsonInclude] public int IntValue;
        [JsonInclude] public string StringValue;
        [JsonInclude] public string[] StringArrayValue;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly MACRO_ACTION UnmarshalValue(ref nint p) => FieldMarshaler.Read<MACRO_ACTION>(ref p);
    }
}
