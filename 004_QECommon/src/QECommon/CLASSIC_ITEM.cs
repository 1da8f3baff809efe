/*
 * Pairs a base station control type with its classic configuration. Like the other marshal types
 * here, it sizes, writes and reads itself through FieldMarshaler on the whole struct.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using static FeatureRoute.FRBSControlFeature;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct CLASSIC_ITEM : ICustomMarshalType<CLASSIC_ITEM>
    {
        [JsonInclude] public BSConrolType ControlType;
        [JsonInclude] public CLASSIC_ITEM_CONFIG Config;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly CLASSIC_ITEM UnmarshalValue(ref nint p) => FieldMarshaler.Read<CLASSIC_ITEM>(ref p);

        /// <summary>
        /// Config arrives by in reference and is copied into the field, so later changes to the
        /// caller's variable do not show in this item.
        /// </summary>
        public CLASSIC_ITEM(BSConrolType controlType, in CLASSIC_ITEM_CONFIG config)
        {
            ControlType = controlType;
            Config = config;
        }
    }
}
