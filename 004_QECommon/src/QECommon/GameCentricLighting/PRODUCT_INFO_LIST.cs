/*
 * Wraps an array of PRODUCT_INFO so the whole set travels as one value. Its length, write and read
 * all go to FieldMarshaler, and it declares no equality of its own.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon.GameCentricLighting
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct PRODUCT_INFO_LIST : ICustomMarshalType<PRODUCT_INFO_LIST>
    {
        [JsonInclude] public PRODUCT_INFO[] ProductInfoList;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly PRODUCT_INFO_LIST UnmarshalValue(ref nint p) => FieldMarshaler.Read<PRODUCT_INFO_LIST>(ref p);
    }
}
