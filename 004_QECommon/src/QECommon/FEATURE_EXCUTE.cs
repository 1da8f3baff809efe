/*
 * Names a feature, its provider, an execute flag, an ID and a wheel index, marshaled through
 * FieldMarshaler; the static using lets the nested types be named bare.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using static FeatureRoute.FRBSControlFeature;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct FEATURE_EXCUTE : ICustomMarshalType<FEATURE_EXCUTE>
    {
        [JsonInclude] public BSControlProviderType ProviderType;
        [JsonInclude] public BSControlFeature Feature;
        [JsonInclude] public FeatureExcute ExcuteFlag;
        [JsonInclude] public string ID;
        [JsonInclude] public int WheelIndex;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        /// <summary>
        /// Returns what is read at p, ignoring the instance.
        /// </summary>
        public readonly FEATURE_EXCUTE UnmarshalValue(ref nint p) => FieldMarshaler.Read<FEATURE_EXCUTE>(ref p);
    }
}
