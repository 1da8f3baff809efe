/*
 * Describes a device by three fixed-size strings, vendor and product IDs, connection type and
 * status. Marshaling goes through FieldMarshaler, and equality compares all seven fields.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct PRODUCT_INFO : ICustomMarshalType<PRODUCT_INFO>, IEquatable<PRODUCT_INFO>
    {
        /// <summary>
        /// Under standard interop marshaling these ByValTStr fields become inline buffers of 256,
        /// 64 and 128 characters. With the Unicode char set, the 256-character DeviceID buffer
        /// takes 512 bytes, so longer strings do not fit whole.
        /// </summary>
        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string DeviceID;
        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string ProductType;
        [JsonInclude, MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceSerialNumber;
        [JsonInclude] public ushort VendorID;
        [JsonInclude] public ushort ProductID;
        [JsonInclude] public DeviceConnectType eConnectType;
        [JsonInclude] public DeviceStatus eStatus;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly PRODUCT_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<PRODUCT_INFO>(ref p);

        public readonly bool Equals(PRODUCT_INFO other)
        {
            // Strings are compared through FieldMarshaler.SameString rather than ==, and the
            // remaining fields are compared by value.
            return FieldMarshaler.SameString(DeviceID, other.DeviceID) && FieldMarshaler.SameString(ProductType, other.ProductType) && FieldMarshaler.SameString(DeviceSerialNumber, other.DeviceSerialNumber)
                && VendorID == other.VendorID && ProductID == other.ProductID && eConnectType == other.eConnectType && eStatus == other.eStatus;
        }
    }
}
