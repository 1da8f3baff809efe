/*
 * Overlay equalizer record (provider type, name, count, string list), packed sequentially on
 * 1-byte boundaries; its length, write and read all delegate to FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using static FeatureRoute.FRBSControlFeature;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct OVERLAY_EQUALIZER : ICustomMarshalType<OVERLAY_EQUALIZER>
    {
        [JsonInclude] public BSControlProviderType ProviderType;
        [JsonInclude] public string Name;
        [JsonInclude] public int DataCount;
        [JsonInclude] public string[] DataList;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// Returns a new value read at p rather than filling this readonly instance, and p is by
        /// ref so the caller sees any change.
        /// </summary>
        public readonly OVERLAY_EQUALIZER UnmarshalValue(ref nint p) => FieldMarshaler.Read<OVERLAY_EQUALIZER>(ref p);
    }
}
