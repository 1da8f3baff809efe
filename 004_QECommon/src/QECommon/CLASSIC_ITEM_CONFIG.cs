/*
 * Holds an enable byte and the feature that a classic item runs, and sizes, writes and reads
 * itself through FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using static FeatureRoute.FRBSControlFeature;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct CLASSIC_ITEM_CONFIG : ICustomMarshalType<CLASSIC_ITEM_CONFIG>
    {
        /// <summary>
        /// A raw byte; with Pack = 1 it takes one byte before the nested Feature struct.
        /// </summary>
        [JsonInclude] public byte Enable;
        [JsonInclude] public BS_FEATURE_INFO Feature;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly CLASSIC_ITEM_CONFIG UnmarshalValue(ref nint p) => FieldMarshaler.Read<CLASSIC_ITEM_CONFIG>(ref p);
    }
}
