using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct PROFILE_ACTION_ITEM_INFO : ICustomMarshalType<PROFILE_ACTION_ITEM_INFO>, IEquatable<PROFILE_ACTION_ITEM_INFO>
    {
        [JsonInclude] public string ID;
        [JsonInclude] public string Name;
        [JsonInclude] public ProfileActionType Action;
        [JsonInclude] public long Time;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly PROFILE_ACTION_ITEM_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<PROFILE_ACTION_ITEM_INFO>(ref p);

        public readonly bool Equals(PROFILE_ACTION_ITEM_INFO other)
        {
            return ID == other.ID && Name == other.Name && Action == other.Action && Time == other.Time;
        }
    }
}
