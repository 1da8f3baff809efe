/*
 * Builds the equalizer payload from EQUALIZER_DATA in a fixed native layout: a band count and up
 * to ten band parameters, each holding a frequency, gain, Q and band type.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QEAPE
{
    /// <summary>
    /// The equalizer as the earbud SDK takes it: its bands, sample rate, preset index and gains.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct EQ_PAYLOAD
    {
        public const int MAX_BAND_COUNT = 10;

        [JsonInclude]
        public int BandCount;
        [JsonInclude]
        public int SampleRate;
        [JsonInclude]
        public int Index;
        [JsonInclude]
        public double Calibration;
        [JsonInclude]
        public double LeftGain;
        [JsonInclude]
        public double RightGain;
        [JsonInclude]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_BAND_COUNT)]
        public EQ_PARAMETER[] Parameters;

        public EQ_PAYLOAD(in QECommon.EQUALIZER_DATA data)
        {
            // ByValArray with SizeConst expects exactly MAX_BAND_COUNT elements when marshaled, so
            // the array is full size even when there are fewer bands.
            Parameters = new EQ_PARAMETER[MAX_BAND_COUNT];
            // For example, 12 bands clamp to 10 and the rest are dropped, while 4 bands fill slots
            // 0 to 3 and leave six zeroed. SampleRate, Index, Calibration and the gains stay zero.
            BandCount = (int)Math.Min(data.BandCount, MAX_BAND_COUNT);
            for (var i = 0; i < BandCount; i++)
            {
                Parameters[i] = new EQ_PARAMETER
                {
                    Frequency = data.BandData[i].Frequency,
                    Gain = data.BandData[i].Gain,
                    Q = data.BandData[i].Q,
                    BandType = AirohaPEQBandType.PEQ_BAND_TYPE_PEAK,
                };
            }
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct EQ_PARAMETER
    {
        [JsonInclude]
        public double Frequency;
        [JsonInclude]
        public double Gain;
        [JsonInclude]
        public double Q;
        [JsonInclude]
        public AirohaPEQBandType BandType;
    }
}
