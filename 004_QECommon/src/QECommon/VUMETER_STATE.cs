/*
 * A packed struct wrapping one VUMeterState value, included in JSON.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct VUMETER_STATE
    {
        [JsonInclude] public VUMeterState eValue;
    }
}
