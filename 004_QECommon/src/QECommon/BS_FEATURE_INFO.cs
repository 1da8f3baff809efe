/*
 * Describes one base station control feature as a provider type, a feature id and an optional
 * macro. It measures, writes and reads itself through FieldMarshaler, each method working on the
 * whole struct. The implicit conversion lets a FEATURE_SELECTION stand wherever this struct is
 * expected.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using static FeatureRoute.FRBSControlFeature;

namespace QECommon
{
    /// <summary>
    /// A feature of a product that a base station control runs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct BS_FEATURE_INFO : ICustomMarshalType<BS_FEATURE_INFO>
    {
        [JsonInclude] public BSControlProviderType ProviderType;
        [JsonInclude] public BSControlFeature FeatureID;
        [JsonInclude] public MACRO_ITEM? Content;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly BS_FEATURE_INFO UnmarshalValue(ref nint p) => FieldMarshaler.Read<BS_FEATURE_INFO>(ref p);

        /// <summary>
        /// Copies only provider and feature; Content stays null, so a converted selection carries
        /// no macro.
        /// </summary>
        public static implicit operator BS_FEATURE_INFO(FEATURE_SELECTION selection) => new() { ProviderType = selection.ProviderType, FeatureID = selection.Feature };
    }
}
