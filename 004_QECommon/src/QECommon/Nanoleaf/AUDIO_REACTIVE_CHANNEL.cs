/*
 * Wraps one AudioReactiveChannel value in a struct with sequential, unpadded layout. The value is
 * serialized to JSON and can be set through the constructor.
 */
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon.Nanoleaf
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct AUDIO_REACTIVE_CHANNEL
    {
        [JsonInclude] public AudioReactiveChannel Value;

        public AUDIO_REACTIVE_CHANNEL(AudioReactiveChannel value)
        {
            Value = value;
        }
    }
}
