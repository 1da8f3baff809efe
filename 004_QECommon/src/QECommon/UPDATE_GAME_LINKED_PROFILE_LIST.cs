/*
 * Holds a list of GAME_INFO as a payload whose length, write and read are all delegated to
 * FieldMarshaler. JsonInclude lets System.Text.Json serialize the public field.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct UPDATE_GAME_LINKED_PROFILE_LIST : ICustomMarshalType<UPDATE_GAME_LINKED_PROFILE_LIST>
    {
        [JsonInclude] public GAME_INFO[] Value;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// Ignores the current instance and returns a new value read at p.
        /// </summary>
        public readonly UPDATE_GAME_LINKED_PROFILE_LIST UnmarshalValue(ref nint p) => FieldMarshaler.Read<UPDATE_GAME_LINKED_PROFILE_LIST>(ref p);
    }
}
