using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon.GameCentricLighting
{
    /// <summary>
    /// A lighting product found on the network.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct PRODUCT_INFO : ICustomMarshalType<PRODUCT_INFO>, IEquatable<PRODUCT_INFO>
    {
        [JsonInclude] public string ID;
        [JsonInclude] public string Name;
        [JsonInclude] public string ProductType;
        [JsonInclude] public DiscoveryType DiscoveryType;
        [JsonInclude] public ushort ProductID;
        [JsonInclude] public DeviceStatus Status;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly PRODUCT_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<PRODUCT_INFO>(ref p);

        public readonly bool Equals(PRODUCT_INFO other)
        {
            return ID == other.ID && Name == other.Name && ProductType == other.ProductType
                && DiscoveryType == other.DiscoveryType && ProductID == other.ProductID && Status == other.Status;
        }
    }
}
