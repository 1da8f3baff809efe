/*
 * A packed data record with no methods; with Pack = 1 the fields sit at offsets 0, 4, 8, 12 and
 * 16, which is 24 bytes in all.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct AIROHA_EQ_EX_DATA
    {
        [JsonInclude] public float Calibration;
        [JsonInclude] public uint SampleRate;
        [JsonInclude] public float LeftTotalGain;
        [JsonInclude] public float RightTotalGain;
        [JsonInclude] public long LastTimestamp;
    }
}
