/*
 * STRING wraps one string for marshalling through MarshalString and compares by its text.
 * STRING_LIST writes a four-byte count followed by each STRING in turn and reads them back the
 * same way. Both move the caller's pointer past the bytes they handle, so values can be written or
 * read back to back.
 */
using System;
using System.Runtime.InteropServices;

namespace QECommon
{
    /// <summary>
    /// A string property value, marshalled as its byte length and UTF-16 text.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct STRING : ICustomMarshalType<STRING>, IEquatable<STRING>
    {
        [System.Text.Json.Serialization.JsonInclude] public string Name;

        public STRING(string name)
        {
            Name = name;
        }

        public static implicit operator STRING(string name) => new STRING(name);

        public readonly int GetLength()
        {
            return MarshalString.Len(Name);
        }

        public readonly void MarshalValue(ref nint p)
        {
            // Adds the byte count that MarshalStringToPtr returns, leaving p at the start of the
            // next value.
            p += MarshalString.MarshalStringToPtr(p, Name);
        }

        public readonly STRING UnmarshalValue(ref nint p)
        {
            var value = new STRING();
            // Reads into the new struct's Name through out and moves p past the bytes consumed.
            // The instance it is called on is not used.
            p += MarshalString.MarshalStringFromPtr(p, out value.Name);
            return value;
        }

        /// <summary>
        /// String == compares ordinally, and two null Names are equal.
        /// </summary>
        public readonly bool Equals(STRING other) => Name == other.Name;

        public override readonly bool Equals(object obj) => obj is STRING other && Equals(other);

        public override readonly int GetHashCode() => Name?.GetHashCode() ?? 0;

        public static bool operator ==(STRING left, STRING right) => left.Equals(right);

        public static bool operator !=(STRING left, STRING right) => !left.Equals(right);

        public override readonly string ToString() => Name;
    }

    /// <summary>
    /// A list of strings as one property value, marshalled as its count and the strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct STRING_LIST : ICustomMarshalType<STRING_LIST>, IEquatable<STRING_LIST>
    {
        public STRING[] Value;

        public STRING_LIST(STRING[] value)
        {
            Value = value;
        }

        public readonly int GetLength()
        {
            // Counts four bytes for the count plus each item's length. Two strings of 10 and 6
            // bytes give 4 + 10 + 6 = 20, and a null Value gives 4.
            int length = sizeof(int);
            foreach (var item in Value ?? Array.Empty<STRING>())
            {
                length += item.GetLength();
            }
            return length;
        }

        public readonly void MarshalValue(ref nint p)
        {
            var list = Value ?? Array.Empty<STRING>();
            Marshal.WriteInt32(p, list.Length);
            p += sizeof(int);
            foreach (var item in list)
            {
                item.MarshalValue(ref p);
            }
        }

        public readonly STRING_LIST UnmarshalValue(ref nint p)
        {
            int count = Marshal.ReadInt32(p);
            p += sizeof(int);
            // A negative count yields an empty array, but p has already moved past the count.
            var list = new STRING[Math.Max(count, 0)];
            for (int i = 0; i < list.Length; i++)
            {
                // list[i] is a default STRING used only to call UnmarshalValue, which fills a
                // fresh value and advances p.
                list[i] = list[i].UnmarshalValue(ref p);
            }
            return new STRING_LIST(list);
        }

        public readonly bool Equals(STRING_LIST other)
        {
            // A null and an empty Value compare equal. Elements are compared through STRING's
            // equality.
            return (Value ?? Array.Empty<STRING>()).AsSpan().SequenceEqual(other.Value ?? Array.Empty<STRING>());
        }

        public override readonly bool Equals(object obj) => obj is STRING_LIST other && Equals(other);

        /// <summary>
        /// Hashes only the element count, which equal lists share. Null and empty both hash to 0,
        /// matching Equals.
        /// </summary>
        public override readonly int GetHashCode() => Value?.Length ?? 0;
    }
}
