/*
 * Describes a named equalizer preset, marshaled through FieldMarshaler, that clones with its own
 * band array and compares either by bands only or by every field.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct EQUALIZER_PRESET_DATA : ICustomMarshalType<EQUALIZER_PRESET_DATA>
    {
        [JsonInclude] public string Name;
        [JsonInclude] public string Id;
        /// <summary>
        /// May be less than the length of DataList; DataEquals and Valid honour it, while Equals
        /// compares the whole arrays.
        /// </summary>
        [JsonInclude] public int DataCount;
        [JsonInclude] public EQUALIZER_PARAMETER[] DataList;
        [JsonInclude] public bool IsSystem;
        [JsonInclude] public bool IsModify;
        [JsonInclude] public long LastTimestamp;
        [JsonInclude] public long CreatedTimestamp;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly EQUALIZER_PRESET_DATA UnmarshalValue(ref nint p) => FieldMarshaler.Read<EQUALIZER_PRESET_DATA>(ref p);

        public EQUALIZER_PRESET_DATA(string name, string id, EQUALIZER_PARAMETER[] dataList, bool isSystem = true, bool isModify = false)
        {
            Name = name;
            Id = id;
            DataCount = dataList.Length;
            // Keeps the caller's array itself, so later edits to it show in the preset; Clone
            // gives an independent copy.
            DataList = dataList;
            IsSystem = isSystem;
            IsModify = isModify;
            LastTimestamp = 0;
            CreatedTimestamp = 0;
        }

        public readonly EQUALIZER_PRESET_DATA Clone()
        {
            var copy = this;
            // Bands are structs, so ToArray copies their values; a null list stays null.
            copy.DataList = DataList?.ToArray();
            return copy;
        }

        public readonly bool DataEquals(in EQUALIZER_PRESET_DATA other)
        {
            // False whenever either list is null, even when both are; with DataCount 2 on both
            // sides, lists that differ only in their third band are equal.
            return DataCount == other.DataCount
                && DataList != null && other.DataList != null
                && DataList.Take(DataCount).SequenceEqual(other.DataList.Take(other.DataCount));
        }

        // The settings compare presets by value: the bands by their contents.
        public override readonly bool Equals(object obj) => obj is EQUALIZER_PRESET_DATA o && Name == o.Name && Id == o.Id
            && IsSystem == o.IsSystem && IsModify == o.IsModify && LastTimestamp == o.LastTimestamp && CreatedTimestamp == o.CreatedTimestamp
            && DataCount == o.DataCount && (DataList ?? []).SequenceEqual(o.DataList ?? []);

        /// <summary>
        /// Uses only fields that Equals also compares, so equal presets always hash alike.
        /// </summary>
        public override readonly int GetHashCode() => HashCode.Combine(Name, Id, DataCount);

        public readonly bool Valid()
        {
            // Id is not checked; DataCount 0, or DataCount 5 with only 4 bands, is invalid.
            return !string.IsNullOrEmpty(Name) && DataList != null && DataCount > 0 && DataCount <= DataList.Length;
        }
    }
}
