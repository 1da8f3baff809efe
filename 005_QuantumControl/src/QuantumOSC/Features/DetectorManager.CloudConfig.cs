/*
 * Applies one platform's part of a cloud rule snapshot to its detector. The dispatcher compares
 * the old and new overrides and presets against the global enable switch and the detector's
 * running state. The action it returns decides whether the new config is applied and whether the
 * detector is stopped or started.
 */
using QECommon;
using QECommon.Feature;

namespace QuantumOSC.Features;

public sealed partial class DetectorManager
{
	private void DispatchToStrategy(string platform, CloudDetectRuleSnapshot snapshot, CloudDetectRuleSnapshot? previous, bool globallyEnabled)
	{
		GDDetector? detector = GetDetector(platform);
		// Platforms with no built detector are ignored here. GetDetector has already logged a
		// warning for them.
		if (detector == null)
			return;

		CloudPlatformOverride newOverride = snapshot.GetPlatform(platform);
		CloudPlatformOverride? oldOverride = previous?.GetPlatform(platform);
		IReadOnlyList<CloudGamePreset> newPresets = snapshot.GetPresetsForPlatform(platform);
		IReadOnlyList<CloudGamePreset>? oldPresets = previous?.GetPresetsForPlatform(platform);

		CloudConfigStrategyDispatcher.StrategyAction action = CloudConfigStrategyDispatcher.Compute(globallyEnabled, detector.IsStarted(), oldOverride, newOverride, oldPresets, newPresets);

		// When no action is needed nothing is logged, so platforms whose rules did not change stay
		// quiet.
		if (!action.ShouldApply && !action.ShouldStart && !action.ShouldStop)
			return;

		QEDebug.Log.Info($"[GameDetection] CloudConfig[{platform}]: apply={action.ShouldApply}, start={action.ShouldStart}, stop={action.ShouldStop}, enable={newOverride?.Enable}, art_flag={newOverride?.ArtFlag}, presets={newPresets.Count}.");

		if (action.ShouldApply)
			detector.ApplyCloudConfig(newOverride, newPresets);

		// Apply happens before stop or start, so a detector restarted here runs with the new
		// config. Stop returns before the start check, so stop wins if the dispatcher set both
		// flags.
		if (action.ShouldStop)
		{
			detector.Stop();
			return;
		}

		if (action.ShouldStart)
		{
			bool started = detector.Start();
			if (!started)
				QEDebug.Log.Error($"[GameDetection] CloudConfig[{platform}]: detector failed to start after cloud apply.");
		}
	}
}
