/*
 * Two RC_HOST_INFO records and a 64-bit Token, laid out sequentially with one-byte packing and
 * marshaled through FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct RC_CONNECTION_INFO : ICustomMarshalType<RC_CONNECTION_INFO>
    {
        [JsonInclude] public RC_HOST_INFO ServerHostInfo;
        [JsonInclude] public RC_HOST_INFO ClientHostInfo;
        [JsonInclude] public long Token;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// This reads a fresh value from p, and the instance it is called on supplies nothing.
        /// </summary>
        public readonly RC_CONNECTION_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<RC_CONNECTION_INFO>(ref p);
    }
}
