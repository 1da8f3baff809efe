/*
 * Holds a band count and its bands, marshaled through FieldMarshaler, and is built from an array
 * or from device-scale gains.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct EQUALIZER_DATA : ICustomMarshalType<EQUALIZER_DATA>
    {
        [JsonInclude] public uint BandCount;
        [JsonInclude] public EQUALIZER_PARAMETER[] BandData;

        public readonly int GetLength() => FieldMarshaler.Len(this);

        public readonly void MarshalValue(ref nint p) => FieldMarshaler.Write(this, ref p);

        public readonly EQUALIZER_DATA UnmarshalValue(ref nint p) => FieldMarshaler.Read<EQUALIZER_DATA>(ref p);

        public EQUALIZER_DATA(in EQUALIZER_PARAMETER[] bandData)
            : this(bandData, (uint)bandData.Length)
        {
        }

        public EQUALIZER_DATA(in EQUALIZER_PARAMETER[] bandData, uint bandCount)
        {
            BandCount = bandCount;
            // Take copies at most bandCount bands into a new array, so BandData does not share the
            // caller's array and can hold fewer bands than BandCount.
            BandData = bandData.Take((int)bandCount).ToArray();
        }

        /// <summary>
        /// Back from the device scale: device = denominator * gain + numerator.
        /// </summary>
        public EQUALIZER_DATA(in EQUALIZER_DEVICE_DATA deviceData, short denominator, short numerator)
        {
            BandCount = deviceData.BandCount;
            BandData = new EQUALIZER_PARAMETER[BandCount];
            for (int i = 0; i < BandCount; ++i)
            {
                // Int subtraction, then float division, so fractions stay: device 7, numerator 1,
                // denominator 4 gives 1.5; denominator 0 gives infinity or NaN, not an exception.
                BandData[i].Gain = (float)(deviceData.BandData[i] - numerator) / denominator;
            }
        }
    }
}
