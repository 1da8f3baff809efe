/*
 * Bundles a preset with one extra struct value and marshals both through FieldMarshaler.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// A preset with the extra data of one equalizer kind.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct EQUALIZER_PRESET_DATA_EX<_ExData> : ICustomMarshalType<EQUALIZER_PRESET_DATA_EX<_ExData>> where _ExData : struct
    {
        [JsonInclude] public EQUALIZER_PRESET_DATA Data;
        /// <summary>
        /// The struct constraint keeps ExData a value that is copied along with the wrapper; arrays
        /// inside it, and the band array of Data, stay shared.
        /// </summary>
        [JsonInclude] public _ExData ExData;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly EQUALIZER_PRESET_DATA_EX<_ExData> UnmarshalValue(ref nint p) => FieldMarshaler.Read<EQUALIZER_PRESET_DATA_EX<_ExData>>(ref p);
    }
}
