/*
 * Reports a focus source, a path and a one-byte focused value, with length, writing and reading
 * done by FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct FOCUS_STATUS_INFO : ICustomMarshalType<FOCUS_STATUS_INFO>
    {
        [JsonInclude] public FOCUS_SOURCE Source;
        [JsonInclude] public string Path;
        [JsonInclude] public byte Focused;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// Returns the value read at p; the fields of this instance play no part.
        /// </summary>
        public readonly FOCUS_STATUS_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<FOCUS_STATUS_INFO>(ref p);
    }
}
