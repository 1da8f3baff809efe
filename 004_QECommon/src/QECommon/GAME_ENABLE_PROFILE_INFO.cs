/*
 * Holds a list of paths with one enabled flag. Marshalling is delegated to FieldMarshaler, which
 * advances the pointer through ref, and JsonInclude makes System.Text.Json serialize the public
 * fields.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct GAME_ENABLE_PROFILE_INFO : ICustomMarshalType<GAME_ENABLE_PROFILE_INFO>
    {
        [JsonInclude] public string[] Paths;
        [JsonInclude] public bool Enabled;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// The instance is not used here; a new value is read from p, and p is advanced.
        /// </summary>
        public readonly GAME_ENABLE_PROFILE_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<GAME_ENABLE_PROFILE_INFO>(ref p);
    }
}
