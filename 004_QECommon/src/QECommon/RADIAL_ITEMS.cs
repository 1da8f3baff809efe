/*
 * Holds a list of CONTROL_FEATURE values for marshaling and JSON, and its three ICustomMarshalType
 * methods hand the struct to FieldMarshaler for length, writing and reading.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using static FeatureRoute.FRBSControlFeature;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct RADIAL_ITEMS : ICustomMarshalType<RADIAL_ITEMS>
    {
        [JsonInclude] public List<CONTROL_FEATURE> Features;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// This returns a new value read from p and uses none of this instance's fields.
        /// </summary>
        public readonly RADIAL_ITEMS UnmarshalValue(ref nint p) => FieldMarshaler.Read<RADIAL_ITEMS>(ref p);
    }
}
