/*
 * Packed sequential struct holding one RC_HOST_INFO. Its length, write and read all go through
 * FieldMarshaler, and p is passed by reference so FieldMarshaler can move it.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct RC_QR_CODE_INFO : ICustomMarshalType<RC_QR_CODE_INFO>
    {
        [JsonInclude] public RC_HOST_INFO HostInfo;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly RC_QR_CODE_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<RC_QR_CODE_INFO>(ref p);
    }
}
