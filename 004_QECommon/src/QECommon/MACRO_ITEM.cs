using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct MACRO_ITEM : ICustomMarshalType<MACRO_ITEM>, IEquatable<MACRO_ITEM>
    {
        [JsonInclude] public MacroType Type;
        [JsonInclude] public string Name;
        [JsonInclude] public string DisplayName;
        [JsonInclude] public string ExtendedName;
        [JsonInclude] public bool IsLoop;
        [JsonInclude] public bool IsStandardDelays;
        [JsonInclude] public int StandardDelays;
        [JsonInclude] public List<MACRO_ACTION> ActionList;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly MACRO_ITEM UnmarshalValue(ref nint p) => FieldMarshaler.Read<MACRO_ITEM>(ref p);

        public MACRO_ITEM(MacroType type, string name, string displayName, string extendedName = "", bool isLoop = false)
            : this(type, name, isLoop, new List<MACRO_ACTION>(), displayName, extendedName, false, 0)
        {
        }

        public MACRO_ITEM(MacroType type, string name, bool isLoop, List<MACRO_ACTION> actionList, string displayName, string extendedName, bool isStandardDelays, int standardDelays)
        {
            Type = type;
            Name = name;
            DisplayName = displayName;
            ExtendedName = extendedName;
            IsLoop = isLoop;
            IsStandardDelays = isStandardDelays;
            StandardDelays = standardDelays;
            ActionList = actionList;
        }

        public readonly MACRO_ITEM Clone()
        {
            var copy = this;
            copy.ActionList = ActionList == null ? new List<MACRO_ACTION>() : new List<MACRO_ACTION>(ActionList);
            return copy;
        }

        public readonly bool Equals(MACRO_ITEM other)
        {
            return Type == other.Type && Name == other.Name && DisplayName == other.DisplayName && ExtendedName == other.ExtendedName
                && IsLoop == other.IsLoop && IsStandardDelays == other.IsStandardDelays && StandardDelays == other.StandardDelays
                && (ActionList ?? []).SequenceEqual(other.ActionList ?? [], MacroActionComparer.Instance);
        }

        private sealed class MacroActionComparer : IEqualityComparer<MACRO_ACTION>
        {
            public static readonly MacroActionComparer Instance = new();

            public bool Equals(MACRO_ACTION x, MACRO_ACTION y)
            {
                return x.Type == y.Type && x.IntValue == y.IntValue && x.StringValue == y.StringValue
                    && (x.StringArrayValue ?? []).SequenceEqual(y.StringArrayValue ?? []);
            }

            public int GetHashCode(MACRO_ACTION obj)
            {
                return HashCode.Combine(obj.Type, obj.IntValue, obj.StringValue);
            }
        }
    }
}
