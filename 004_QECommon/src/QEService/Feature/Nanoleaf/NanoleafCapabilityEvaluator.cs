/*
 * Derives a device's capability flags from its model and firmware. A blank model, or an unparsable
 * firmware on an audio-capable model, returns false; other models succeed with NONE.
 */
using QECommon.Feature;
using QECommon.Nanoleaf;

namespace QEService.Feature.Nanoleaf;

internal static class NanoleafCapabilityEvaluator
{
    private static readonly Version s_AudioReactiveFirmwareThreshold = new(12, 2, 0);

    public static bool TryGetCapabilities(NanoleafDeviceInfo device, out NanoleafCapability capabilities)
    {
        capabilities = NanoleafCapability.NONE;

        if (string.IsNullOrWhiteSpace(device.Model))
        {
            return false;
        }

        if (!NanoleafModelPidMap.SupportsAudioReactiveModel(device.Model))
        {
            return true;
        }

        if (!Version.TryParse(device.FirmwareVersion, out var parsed))
        {
            // Firmware version is missing or malformed. Treat as unsupported.
            return false;
        }

        // Two-part firmware such as "12.2" parses with an undefined build and compares below
        // 12.2.0, so it gets no audio flag.
        if (parsed.CompareTo(s_AudioReactiveFirmwareThreshold) >= 0)
        {
            capabilities |= NanoleafCapability.AUDIO_REACTIVE;
        }

        return true;
    }
}
