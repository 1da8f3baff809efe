/*
 * Pairs a dump source with a file path and routes length, writing and reading through
 * FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct DUMP_FILE_INFO : ICustomMarshalType<DUMP_FILE_INFO>
    {
        [JsonInclude] public DumpSource Source;
        [JsonInclude] public string FilePath;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// Reads a new value at p; the instance it is called on is ignored.
        /// </summary>
        public readonly DUMP_FILE_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<DUMP_FILE_INFO>(ref p);
    }
}
