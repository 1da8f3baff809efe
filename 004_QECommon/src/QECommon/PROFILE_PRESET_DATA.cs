/*
 * Holds a preset's name, IDs, colour, two flags and four timestamps, with marshaling handed to
 * FieldMarshaler. Valid requires a name and an ID, DataEquals compares only Name and Color, and
 * the static GetValidName picks a name not already taken.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct PROFILE_PRESET_DATA : ICustomMarshalType<PROFILE_PRESET_DATA>
    {
        [JsonInclude] public string Name;
        [JsonInclude] public string Id;
        [JsonInclude] public string SourceId;
        [JsonInclude] public uint Color;
        [JsonInclude] public bool IsSystem;
        [JsonInclude] public bool IsModify;
        [JsonInclude] public long LastTimestamp;
        [JsonInclude] public long CreatedTimestamp;
        [JsonInclude] public long NameTimestamp;
        [JsonInclude] public long ColorTimestamp;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly PROFILE_PRESET_DATA UnmarshalValue(ref nint p) => FieldMarshaler.Read<PROFILE_PRESET_DATA>(ref p);

        public readonly PROFILE_PRESET_DATA Clone()
        {
            // Returning this from a struct copies every field, and the copied string fields refer
            // to the same immutable strings.
            return this;
        }

        public readonly bool DataEquals(in PROFILE_PRESET_DATA other)
        {
            // Id, flags and timestamps are ignored, so presets with equal Name and Color match
            // even when their Ids differ.
            return Name == other.Name && Color == other.Color;
        }

        public readonly bool Valid()
        {
            // Name must contain a non-space character, while an Id made only of spaces still
            // passes.
            return !string.IsNullOrWhiteSpace(Name) && !string.IsNullOrEmpty(Id);
        }

        /// <summary>
        /// The name itself when no preset has it, else the name with the first free " (n)" suffix.
        /// </summary>
        public static string GetValidName(IEnumerable<string> usedNames, string name)
        {
            // Duplicates collapse here, and the default comparer is case-sensitive, so "a" does
            // not block "A". For example, used names {"A", "A (1)"} and name "A" give "A (2)".
            var used = new HashSet<string>(usedNames);
            if (!used.Contains(name))
            {
                return name;
            }
            for (int i = 1; ; ++i)
            {
                string candidate = $"{name} ({i})";
                if (!used.Contains(candidate))
                {
                    return candidate;
                }
            }
        }
    }
}
