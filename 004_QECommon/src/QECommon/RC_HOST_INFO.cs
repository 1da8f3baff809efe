/*
 * One host's id, port, name, uuid and address, laid out sequentially with one-byte packing. The
 * string fields make the struct non-blittable, and its length, writing and reading all go through
 * FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct RC_HOST_INFO : ICustomMarshalType<RC_HOST_INFO>
    {
        [JsonInclude] public long Uid;
        [JsonInclude] public int Port;
        [JsonInclude] public string Name;
        [JsonInclude] public string Uuid;
        [JsonInclude] public string IPAddress;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly RC_HOST_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<RC_HOST_INFO>(ref p);
    }
}
