using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using static FeatureRoute.FRBSControlFeature;

namespace QECommon
{
    /// <summary>
    /// A feature of a product on a slot of the radial menu, with the macro it runs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct CONTROL_FEATURE : ICustomMarshalType<CONTROL_FEATURE>
    {
        [JsonInclude] public BSControlProviderType ProviderType;
        [JsonInclude] public BSControlFeature FeatureID;
        [JsonInclude] public string Icon;
        [JsonInclude] public MACRO_ITEM? Content;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly CONTROL_FEATURE UnmarshalValue(ref nint p) => FieldMarshaler.Read<CONTROL_FEATURE>(ref p);
    }
}
