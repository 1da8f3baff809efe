/*
 * Carries a GUID string, a name and a path, with length, writing and reading handed to
 * FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct FEEDBACK : ICustomMarshalType<FEEDBACK>
    {
        [JsonInclude] public string Guid;
        [JsonInclude] public string Name;
        [JsonInclude] public string Path;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// Reads a fresh value; the fields of the receiver are unused.
        /// </summary>
        public readonly FEEDBACK UnmarshalValue(ref nint p) => FieldMarshaler.Read<FEEDBACK>(ref p);
    }
}
