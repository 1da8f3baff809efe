/*
 * Names a preset and a PresetResetType, with length, write and read all delegated to
 * FieldMarshaler. UnmarshalValue returns a new value read from p rather than changing this.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct PROFILE_RESET_INFO : ICustomMarshalType<PROFILE_RESET_INFO>
    {
        [JsonInclude] public string Name;
        [JsonInclude] public PresetResetType Type;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly PROFILE_RESET_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<PROFILE_RESET_INFO>(ref p);
    }
}
