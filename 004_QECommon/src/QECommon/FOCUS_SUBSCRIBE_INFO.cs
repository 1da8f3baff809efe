using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct FOCUS_SUBSCRIBE_INFO : ICustomMarshalType<FOCUS_SUBSCRIBE_INFO>, IEquatable<FOCUS_SUBSCRIBE_INFO>
    {
        [JsonInclude] public FOCUS_SOURCE Source;
        [JsonInclude] public string Path;
        [JsonInclude] public string Ext;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly FOCUS_SUBSCRIBE_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<FOCUS_SUBSCRIBE_INFO>(ref p);

        public readonly bool Equals(FOCUS_SUBSCRIBE_INFO other)
        {
            return Source == other.Source && Path == other.Path && Ext == other.Ext;
        }
    }
}
