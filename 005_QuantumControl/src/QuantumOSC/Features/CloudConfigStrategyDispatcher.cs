/*
 * Compares the old and new platform override and preset lists to decide whether the new config
 * must be applied. It combines the global switch with the new override's Enable flag to decide
 * whether the detector starts or stops. The caller acts on the returned flags.
 */
#nullable enable

using System.Collections.Generic;

namespace QuantumOSC.Features;

/// <summary>
/// Works out what a new cloud config means for one platform's detector: apply it, start or stop the detector.
/// </summary>
internal static class CloudConfigStrategyDispatcher
{
    internal readonly record struct StrategyAction(bool ShouldApply, bool ShouldStart, bool ShouldStop);

    public static StrategyAction Compute(
        bool globallyEnabled,
        bool isStarted,
        CloudPlatformOverride? oldOverride,
        CloudPlatformOverride? newOverride,
        IReadOnlyList<CloudGamePreset>? oldPresets,
        IReadOnlyList<CloudGamePreset> newPresets)
    {
        bool changed = !Equals(oldOverride, newOverride) || !PresetsEqual(oldPresets, newPresets);
        // A missing new override counts as enabled. For example, global on, no override and not
        // started gives start true and stop false.
        bool enabled = globallyEnabled && (newOverride?.Enable ?? true);
        // Start needs enabled and stop needs not enabled, so both are never true together. Apply
        // depends only on whether something changed.
        return new StrategyAction(changed, enabled && !isStarted, !enabled && isStarted);
    }

    private static bool PresetsEqual(IReadOnlyList<CloudGamePreset>? a, IReadOnlyList<CloudGamePreset> b)
    {
        // A null old list counts as zero presets, so it equals an empty new list. The array is
        // indexed only when count > 0, which means it is non-null.
        int count = a?.Count ?? 0;
        if (count != b.Count)
        {
            return false;
        }
        for (int i = 0; i < count; i++)
        {
            if (!a![i].Equals(b[i]))
            {
                return false;
            }
        }
        return true;
    }
}
