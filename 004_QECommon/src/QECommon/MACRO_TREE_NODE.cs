using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct MACRO_TREE_NODE : ICustomMarshalType<MACRO_TREE_NODE>, IEquatable<MACRO_TREE_NODE>
    {
        [JsonInclude] public bool IsFolder;
        [JsonInclude] public string Id;
        [JsonInclude] public string Name;
        [JsonInclude] public List<MACRO_TREE_NODE> ChildList;
        [JsonInclude] public string IconPath;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly MACRO_TREE_NODE UnmarshalValue(ref nint p) => FieldMarshaler.Read<MACRO_TREE_NODE>(ref p);

        public MACRO_TREE_NODE(bool isFolder, string id, string name, List<MACRO_TREE_NODE> childList, string iconPath)
        {
            IsFolder = isFolder;
            Id = id;
            Name = name;
            ChildList = childList;
            IconPath = iconPath;
        }

        public readonly MACRO_TREE_NODE Clone()
        {
            return new MACRO_TREE_NODE(IsFolder, Id, Name, ChildList?.Select(child => child.Clone()).ToList() ?? new List<MACRO_TREE_NODE>(), IconPath);
        }

        public readonly bool Equals(MACRO_TREE_NODE other)
        {
            return IsFolder == other.IsFolder && Id == other.Id && Name == other.Name && IconPath == other.IconPath
                && (ChildList ?? []).SequenceEqual(other.ChildList ?? []);
        }
    }
}
