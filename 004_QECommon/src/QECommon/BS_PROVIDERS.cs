/*
 * Maps each base station provider type to an online flag, and measures, writes and reads itself
 * through FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using static FeatureRoute.FRBSControlFeature;

namespace QECommon
{
    /// <summary>
    /// Whether each provider of the base station is online.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct BS_PROVIDERS : ICustomMarshalType<BS_PROVIDERS>
    {
        /// <summary>
        /// Keyed by provider type, so each provider has at most one flag; a default struct leaves
        /// this null.
        /// </summary>
        [JsonInclude] public Dictionary<BSControlProviderType, bool> Providers;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly BS_PROVIDERS UnmarshalValue(ref nint p) => FieldMarshaler.Read<BS_PROVIDERS>(ref p);
    }
}
