/*
 * Wraps an array of GAME_INFO for marshalling and compares two lists item by item, in order,
 * through GAME_INFO.Equals. A null array counts as equal to an empty one.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct GAME_INFO_LIST : ICustomMarshalType<GAME_INFO_LIST>
    {
        [JsonInclude] public GAME_INFO[] GameInfoList;

        public static bool operator ==(GAME_INFO_LIST left, GAME_INFO_LIST right) => (left.GameInfoList ?? []).SequenceEqual(right.GameInfoList ?? []);

        public static bool operator !=(GAME_INFO_LIST left, GAME_INFO_LIST right) => !(left == right);

        public override readonly bool Equals(object obj) => obj is GAME_INFO_LIST other && this == other;

        /// <summary>
        /// The array length is the hash, so null and empty both give 0, which matches the equality
        /// above, and any two lists of the same size collide.
        /// </summary>
        public override readonly int GetHashCode() => GameInfoList?.Length ?? 0;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly GAME_INFO_LIST UnmarshalValue(ref nint p) => FieldMarshaler.Read<GAME_INFO_LIST>(ref p);
    }
}
