/*
 * Applies cloud configuration to the Epic detector. It stores the registry override that changes
 * where the manifest folder is looked up, logs what was applied, and rescans at once if detection
 * is running. It also tears down the inventory monitor once the detection loop has stopped.
 */
using System.Collections.Generic;
using System.Runtime.Versioning;
using QECommon;

namespace QuantumOSC.Features;


using System.Diagnostics.CodeAnalysis;
using System.Threading;

[SupportedOSPlatform("windows")]
public sealed partial class EpicStrategy
{
    private protected override CloudArtFlag GetDefaultArtFlag()
    {
        return CloudArtFlag.ProcessIconOrCloudConfigUrl;
    }

    private protected override void OnCloudConfigApplied(CloudPlatformOverride? @override, IReadOnlyList<CloudGamePreset> presets)
    {
        base.OnCloudConfigApplied(@override, presets);

        CloudRegistryRef? newRegistry = @override?.Registry;
        // The override is logged only when it actually differs, so reapplying the same config
        // stays quiet. The new value is used from the next GetEpicCachePath call.
        if (!Equals(newRegistry, m_pCloudRegistryOverride))
        {
            m_pCloudRegistryOverride = newRegistry;
            if (newRegistry is null)
            {
                QEDebug.Log.Info($"[GameDetection] CloudConfig[{PLATFORM_NAME}]: registry override cleared, falling back to default.");
            }
            else
            {
                QEDebug.Log.Info($"[GameDetection] CloudConfig[{PLATFORM_NAME}]: registry override set hive={newRegistry.Hive}, path={newRegistry.Path}, value={newRegistry.Value}.");
            }
        }

        QEDebug.Log.Info($"[GameDetection] CloudConfig[{PLATFORM_NAME}]: applied art_flag={GetCloudArtFlag()}, presets={presets.Count}.");

        if (IsStarted())
        {
            // Rescan right away rather than waiting for the loop, so a changed registry location
            // or changed presets show up immediately.
            Rescan(CancellationToken.None);
        }
    }

    protected override void OnAfterStopDetectionLoop()
    {
        lock (m_MonitorLock)
        {
            m_pInventoryMonitor?.Dispose();
            m_pInventoryMonitor = null;
            // The observed path is reset together with the monitor, under the same lock that
            // SyncInventoryMonitor takes.
            m_ObservedInventoryMonitorCachePath = string.Empty;
        }
    }
}
