using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct LIGHTING_PRESET_DATA : ICustomMarshalType<LIGHTING_PRESET_DATA>
    {
        [JsonInclude] public string Name;
        [JsonInclude] public string Id;
        [JsonInclude] public bool SyncAllLights;
        [JsonInclude] public int DataCount;
        [JsonInclude] public LIGHTING_PARAMETER[] DataList;
        [JsonInclude] public bool IsSystem;
        [JsonInclude] public bool IsModify;
        [JsonInclude] public long LastTimestamp;
        [JsonInclude] public long CreatedTimestamp;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly LIGHTING_PRESET_DATA UnmarshalValue(ref nint p) => FieldMarshaler.Read<LIGHTING_PRESET_DATA>(ref p);

        public LIGHTING_PRESET_DATA(string name, string id, bool syncAllLights, LIGHTING_PARAMETER[] dataList, bool isSystem, bool isModify)
        {
            Name = name;
            Id = id;
            SyncAllLights = syncAllLights;
            DataCount = dataList.Length;
            DataList = dataList;
            IsSystem = isSystem;
            IsModify = isModify;
            LastTimestamp = 0;
            CreatedTimestamp = 0;
        }

        public readonly LIGHTING_PRESET_DATA Clone()
        {
            var copy = this;
            copy.DataList = DataList?.Select(p => { p.KeyFrames = p.KeyFrames?.ToArray(); return p; }).ToArray();
            return copy;
        }

        public readonly bool DataEquals(in LIGHTING_PRESET_DATA other)
        {
            if (SyncAllLights != other.SyncAllLights || DataCount != other.DataCount || DataList == null || other.DataList == null)
            {
                return false;
            }
            for (int i = 0; i < DataCount; ++i)
            {
                if (!DataList[i].LightAnimation.Equals(other.DataList[i].LightAnimation)
                    || !DataList[i].KeyFrames.SequenceEqual(other.DataList[i].KeyFrames))
                {
                    return false;
                }
            }
            return true;
        }

        public readonly bool Valid()
        {
            return !string.IsNullOrEmpty(Name) && DataList != null && DataCount > 0 && DataCount <= DataList.Length
                && DataList.Take(DataCount).All(p => p.KeyFrames != null && p.DataCount == p.KeyFrames.Length);
        }
    }
}
