/*
 * Host, port and auth token for reaching a device API, carried as JSON or through FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon.Nanoleaf
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct NANOLEAF_DEVICE_API_INFO : ICustomMarshalType<NANOLEAF_DEVICE_API_INFO>
    {
        [JsonInclude] public string Host;
        [JsonInclude] public int Port;
        /// <summary>
        /// JsonInclude covers this field too, so any JSON written from this struct contains the
        /// token.
        /// </summary>
        [JsonInclude] public string AuthToken;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly NANOLEAF_DEVICE_API_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<NANOLEAF_DEVICE_API_INFO>(ref p);
    }
}
