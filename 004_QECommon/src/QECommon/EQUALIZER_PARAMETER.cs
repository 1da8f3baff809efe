/*
 * Describes one equalizer band by frequency, gain, Q and band type, in a sequential layout with
 * 1-byte packing.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// One equalizer band, blittable: the EqCurve library reads arrays of it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct EQUALIZER_PARAMETER
    {
        [JsonInclude] public float Frequency;
        [JsonInclude] public float Gain;
        [JsonInclude] public float Q;
        /// <summary>
        /// With Pack = 1 this field follows Q directly, so the size of its enum sets the marshaled
        /// size of the struct.
        /// </summary>
        [JsonInclude] public EqualizerBandType BandType;

        public EQUALIZER_PARAMETER(float frequency, float gain, float q, EqualizerBandType bandType)
        {
            Frequency = frequency;
            Gain = gain;
            Q = q;
            BandType = bandType;
        }
    }
}
