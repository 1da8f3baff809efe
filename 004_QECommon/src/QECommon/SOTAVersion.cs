/*
 * Packed struct of Version and ReleaseNotes strings. Its length, write and read all go through
 * FieldMarshaler, with p passed by reference so FieldMarshaler can move it.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct SOTAVersion : ICustomMarshalType<SOTAVersion>
    {
        [JsonInclude] public string Version;
        [JsonInclude] public string ReleaseNotes;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly SOTAVersion UnmarshalValue(ref nint p) => FieldMarshaler.Read<SOTAVersion>(ref p);
    }
}
