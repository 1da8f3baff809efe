/*
 * Pairs a source name with a _ValueType struct value and delegates length, write and read to
 * FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct PRESET_COPY<_ValueType> : ICustomMarshalType<PRESET_COPY<_ValueType>> where _ValueType : struct
    {
        [JsonInclude] public string SourceName;
        [JsonInclude] public _ValueType Data;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// Builds a new instance from p without reading this. Because p is passed by ref, the
        /// caller sees wherever FieldMarshaler leaves it.
        /// </summary>
        public readonly PRESET_COPY<_ValueType> UnmarshalValue(ref nint p) => FieldMarshaler.Read<PRESET_COPY<_ValueType>>(ref p);
    }
}
