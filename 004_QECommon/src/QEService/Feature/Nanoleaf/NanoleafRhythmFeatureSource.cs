/*
 * Byte-backed enum naming the two rhythm sources, stream or hardware.
 */
namespace QEService.Feature.Nanoleaf
{
    public enum NanoleafRhythmFeatureSource : byte
    {
        Stream = 0,
        RhythmHardware = 1
    }
}
