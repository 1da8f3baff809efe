/*
 * Wraps one NanoleafCapability value with sequential, unpadded layout and JSON serialization.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon.Nanoleaf
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct NANOLEAF_CAPABILITIES
    {
        [JsonInclude] public NanoleafCapability Value;

        public NANOLEAF_CAPABILITIES(NanoleafCapability value)
        {
            Value = value;
        }
    }
}
