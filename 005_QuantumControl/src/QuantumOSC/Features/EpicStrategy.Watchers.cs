/*
 * Holds the shared game caches and the file-system monitor on the Epic manifest folder. The
 * monitor's callback filters events and sets m_ItemInventoryChangedEvent, which wakes the
 * detection loop so it rescans. The game dictionaries are guarded by m_InstalledGamesLock, and the
 * monitor and its observed path by m_MonitorLock.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using QECommon;

namespace QuantumOSC.Features;


[SupportedOSPlatform("windows")]
public sealed partial class EpicStrategy
{
    private readonly object m_InstalledGamesLock = new();
    /// <summary>
    /// Keys are executable paths compared case-insensitively. The installed and unavailable caches
    /// together decide which manifest mappings are kept.
    /// </summary>
    private readonly Dictionary<string, GAME_INFO> m_InstalledGamesCache = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, GAME_INFO> m_UnavailableGamesCache = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> m_TrackedGameManifestPaths = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Auto-reset, so several monitor events arriving before the loop wakes collapse into one
    /// rescan.
    /// </summary>
    private readonly AutoResetEvent m_ItemInventoryChangedEvent = new(false);
    private readonly object m_MonitorLock = new();
    private string m_ObservedInventoryMonitorCachePath = string.Empty;

    /// <summary>
    /// Only creations, deletions and renames matter. A ContentChanged event of type Changed,
    /// meaning an edit of an existing .item, is ignored, as is any other kind.
    /// </summary>
    internal static bool ShouldRescanOnInventoryMonitorEvent(FileSystemMonitor.MonitorEvent monitorEvent)
    {
        return monitorEvent.Kind switch
        {
            FileSystemMonitor.MonitorEventKind.TargetDirectoryCreated or
            FileSystemMonitor.MonitorEventKind.TargetDirectoryDeleted or
            FileSystemMonitor.MonitorEventKind.TargetDirectoryRenamed or
            FileSystemMonitor.MonitorEventKind.ContentRenamed => true,
            FileSystemMonitor.MonitorEventKind.ContentChanged => monitorEvent.ChangeType == WatcherChangeTypes.Created ||
                monitorEvent.ChangeType == WatcherChangeTypes.Deleted,
            _ => false
        };
    }

    /// <summary>
    /// Skips only when a monitor is already running on the same path, compared case-insensitively.
    /// A failed start leaves no monitor, so the same path is retried next time.
    /// </summary>
    internal static bool ShouldSkipInventoryMonitorSync(string observedCachePath, string cachePath, bool hasActiveMonitor)
    {
        return hasActiveMonitor && string.Equals(observedCachePath, cachePath, StringComparison.OrdinalIgnoreCase);
    }

    [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "Watcher startup failures should not tear down detector operation.")]
    private void SyncInventoryMonitor(string cachePath)
    {
        lock (m_MonitorLock)
        {
            if (ShouldSkipInventoryMonitorSync(m_ObservedInventoryMonitorCachePath, cachePath, m_pInventoryMonitor is not null))
            {
                return;
            }

            m_pInventoryMonitor?.Dispose();
            m_pInventoryMonitor = null;
            // The path is recorded before any early return, so a blank or missing folder is still
            // remembered.
            m_ObservedInventoryMonitorCachePath = cachePath ?? string.Empty;

            if (string.IsNullOrWhiteSpace(cachePath))
            {
                return;
            }

            // The monitor watches the parent of the Manifests folder for the target folder name,
            // so creating, deleting or renaming the folder is seen too. For example,
            // X:\Data\Manifests gives parent X:\Data and name Manifests.
            string? manifestDirectoryPath = Path.GetDirectoryName(cachePath);
            string manifestDirectoryName = Path.GetFileName(cachePath);
            if (string.IsNullOrWhiteSpace(manifestDirectoryPath) ||
                string.IsNullOrWhiteSpace(manifestDirectoryName) ||
                !Directory.Exists(manifestDirectoryPath))
            {
                return;
            }

            try
            {
                FileSystemMonitor monitor = new(
                    manifestDirectoryPath,
                    manifestDirectoryName,
                    EPIC_ITEM_FILE_PATTERN,
                    HandleInventoryMonitorEvent,
                    true);
                // A monitor that fails to start is disposed rather than kept, leaving
                // m_pInventoryMonitor null so the next sync tries again.
                if (!monitor.Start())
                {
                    monitor.Dispose();
                    return;
                }

                m_pInventoryMonitor = monitor;
            }
            catch (Exception ex)
            {
                QEDebug.Log.Warning($"[GameDetection] Failed to start Epic inventory monitor for {cachePath}. {ex.Message}");
            }
        }
    }

    private void HandleInventoryMonitorEvent(FileSystemMonitor.MonitorEvent monitorEvent)
    {
        if (!ShouldRescanOnInventoryMonitorEvent(monitorEvent))
        {
            return;
        }

        m_ItemInventoryChangedEvent.Set();
    }
}
