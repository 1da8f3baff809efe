/*
 * Carries a source name and a destination name as plain strings with no fixed size, and hands
 * length, write and read to FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct PRESET_RENAME : ICustomMarshalType<PRESET_RENAME>
    {
        [JsonInclude] public string SourceName;
        [JsonInclude] public string DestName;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// Returns the value read from p; the receiver is readonly and stays unchanged.
        /// </summary>
        public readonly PRESET_RENAME UnmarshalValue(ref nint p) => FieldMarshaler.Read<PRESET_RENAME>(ref p);
    }
}
