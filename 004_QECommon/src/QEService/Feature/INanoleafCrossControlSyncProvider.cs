/*
 * Contract for receiving an audio-reactive state update: mode, channel and a sensitivity byte.
 */
using QECommon.Nanoleaf;

namespace QEService.Feature
{
    public interface INanoleafCrossControlSyncProvider
    {
        void UpdateAudioReactiveState(ModeType modeType, AudioReactiveChannel channel, byte sensitivity);
    }
}
