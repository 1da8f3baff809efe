/*
 * Turns FileSystemMonitor callbacks into auto-reset events so the detection loop can block on
 * plain WaitHandle lists. Each of the two group classes keeps a case-insensitive dictionary of
 * watchers in step with a target key set: a sync disposes watchers whose key has left the set and
 * creates watchers for new keys. PendingManifestWatcher follows one appmanifest file and signals
 * twice, once at once and once more after a delay through a one-shot timer.
 * ManifestInventoryWatcher follows a steamapps folder for appmanifest_*.acf changes. Both groups
 * hand out their handles sorted by key, and the loop relies on that order to map a wait index back
 * to a watcher.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using QECommon;

#endregion

namespace QuantumOSC.Features;

public sealed partial class SteamStrategy
{
    /// <summary>
    /// Holds one watcher per app id in the pending first-discovery set, so a change to a manifest
    /// that was not ready can wake the loop for that app id alone.
    /// </summary>
    private sealed class PendingManifestWatcherGroup : IDisposable
    {
        /// <summary>
        /// Keys are app ids and compare case-insensitively, which matches the comparers the sync
        /// and ordering code use.
        /// </summary>
        private readonly Dictionary<string, PendingManifestWatcher> m_Watchers =
            new(StringComparer.OrdinalIgnoreCase)
            ;

        /// <summary>
        /// Reconciles the watchers with a map of app id to manifest path. An app id that is still
        /// present keeps its watcher and only retargets it. A new app id gets a fresh watcher, and
        /// an app id that has gone is disposed. Blank app ids are dropped from the target set.
        /// </summary>
        public void SyncManifestPaths(IReadOnlyDictionary<string, string> manifestPaths)
        {
            HashSet<string> aTargetAppIds =
                new(manifestPaths.Keys.Where(appId => !string.IsNullOrWhiteSpace(appId)), StringComparer.OrdinalIgnoreCase);
            // ToArray materialises the keys to drop before the dictionary is mutated, because
            // removing entries while enumerating Keys would throw.
            foreach (string bAppId in m_Watchers.Keys.Except(aTargetAppIds, StringComparer.OrdinalIgnoreCase).ToArray())
            {
                m_Watchers[bAppId].Dispose();
                m_Watchers.Remove(bAppId);
            }

            foreach (string bAppId in aTargetAppIds)
            {
                // UpdateManifestPath does nothing when the path is unchanged, so a resync with the
                // same paths keeps existing monitors and their pending signals.
                if (m_Watchers.TryGetValue(bAppId, out PendingManifestWatcher? pExistingWatcher))
                {
                    pExistingWatcher.UpdateManifestPath(manifestPaths[bAppId]);
                    continue;
                }

                m_Watchers.Add(bAppId, new PendingManifestWatcher(bAppId, manifestPaths[bAppId]));
            }
        }

        /// <summary>
        /// Returns the keys in the same case-insensitive order that GetWaitHandles uses. The loop
        /// captures this list before it waits and indexes it with the position of the handle that
        /// fired.
        /// </summary>
        public IReadOnlyList<string> GetAppIdsInWaitOrder()
        {
            List<string> aWaitOrder = [];
            aWaitOrder.AddRange(m_Watchers.Keys.OrderBy(appId => appId, StringComparer.OrdinalIgnoreCase));
            return aWaitOrder;
        }

        /// <summary>
        /// Builds the handle list through GetAppIdsInWaitOrder, so handle i always belongs to app
        /// id i of that list as long as no sync happens between the two calls.
        /// </summary>
        public IReadOnlyList<WaitHandle> GetWaitHandles()
        {
            IReadOnlyList<string> aWaitOrder = GetAppIdsInWaitOrder();
            List<WaitHandle> aWaitHandles = [];
            aWaitHandles.AddRange(aWaitOrder.Select(appId => m_Watchers[appId].WaitHandle));
            return aWaitHandles;
        }

        /// <summary>
        /// Disposes every watcher and then empties the map, so the group can be disposed once the
        /// loop exits without leaking monitors or timers.
        /// </summary>
        public void Dispose()
        {
            foreach (PendingManifestWatcher bWatcher in m_Watchers.Values)
            {
                bWatcher.Dispose();
            }

            m_Watchers.Clear();
        }
    }

    /// <summary>
    /// Watches a single manifest file. A burst of file events becomes an immediate signal plus one
    /// delayed recheck signal.
    /// </summary>
    private sealed class PendingManifestWatcher : IDisposable
    {
        /// <summary>
        /// Auto-reset, so each Set releases one wait and then clears itself; several changes before
        /// the next wait collapse into a single wakeup.
        /// </summary>
        private readonly AutoResetEvent     m_Event         = new(false);
        /// <summary>
        /// Dispose sets m_bDisposed under this lock before the event is disposed, so a timer
        /// callback that runs afterwards returns without setting the event.
        /// </summary>
        private readonly object             m_RecheckLock  = new();
        private          bool               m_bDisposed;
        private readonly string             m_AppId;
        /// <summary>
        /// One-shot timer, rearmed on every change; it is never periodic.
        /// </summary>
        private readonly Timer?              m_RecheckTimer;
        /// <summary>
        /// Null when the directory is missing or the monitor could not start. The watcher then
        /// never signals until a later UpdateManifestPath succeeds.
        /// </summary>
        private          FileSystemMonitor? m_pMonitor;
        private          string             m_ManifestPath;

        /// <summary>
        /// Sets the fields before CreateOrReplaceMonitor runs, because the monitor's failure log
        /// reads m_AppId.
        /// </summary>
        public PendingManifestWatcher(string appId, string manifestPath)
        {
            m_AppId = appId;
            m_ManifestPath = manifestPath;
            // The timer is created disarmed (infinite due time and period); SignalManifestChanged
            // arms it.
            m_RecheckTimer = new Timer(_ => OnDelayedRecheck(), null, Timeout.Infinite, Timeout.Infinite);
            CreateOrReplaceMonitor(manifestPath);
        }

        public WaitHandle WaitHandle => m_Event;

        /// <summary>
        /// Comparison ignores case, so a path that differs only in letter case keeps the current
        /// monitor.
        /// </summary>
        public void UpdateManifestPath(string manifestPath)
        {
            if (string.Equals(m_ManifestPath, manifestPath, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            m_ManifestPath = manifestPath;
            CreateOrReplaceMonitor(manifestPath);
        }

        /// <summary>
        /// Builds and starts the new monitor before swapping it in, then disposes the previous one.
        /// The old monitor can keep reporting until the replacement is in place. Any failure (blank
        /// parts, missing directory, Start returning false, or an exception) leaves m_pMonitor
        /// null.
        /// </summary>
        private void CreateOrReplaceMonitor(string manifestPath)
        {
            // The null-forgiving operator only quiets the compiler; a null or empty directory is
            // rejected by the check below.
            string bDirectory = Path.GetDirectoryName(manifestPath)!;
            string bFileName = Path.GetFileName(manifestPath);
            FileSystemMonitor? pMonitor = null;

            try
            {
                // Directory.Exists is checked first, because a monitor cannot be attached to a
                // folder that is not there yet.
                if (string.IsNullOrWhiteSpace(bDirectory) == false &&
                    string.IsNullOrWhiteSpace(bFileName) == false &&
                    Directory.Exists(bDirectory))
                {
                    pMonitor = new FileSystemMonitor(bDirectory, bFileName, bFileName, HandleMonitorEvent);
                    // A monitor that fails to start is disposed at once and treated as absent.
                    if (pMonitor.Start() == false)
                    {
                        pMonitor.Dispose();
                        pMonitor = null;
                    }
                }
            }
            catch (Exception pException)
            {
                pMonitor?.Dispose();
                pMonitor = null;
                QEDebug.Log.Warning($"[GameDetection] Windows Steam pending manifest monitor failed for AppId={m_AppId}, Path={manifestPath}. {pException.Message}" );
            }

            // Swapping before disposing the previous monitor avoids a window in which m_pMonitor
            // points at a disposed object.
            FileSystemMonitor? pPrevious = m_pMonitor;
            m_pMonitor = pMonitor;
            pPrevious?.Dispose();
        }

        /// <summary>
        /// The event kind is ignored; any create, change, rename or delete of the manifest counts
        /// as a change.
        /// </summary>
        private void HandleMonitorEvent(FileSystemMonitor.MonitorEvent monitorEvent)
        {
            _ = monitorEvent;
            SignalManifestChanged();
        }

        /// <summary>
        /// Signals at once, then pushes the recheck timer back by
        /// PENDING_MANIFEST_RECHECK_DELAY_MS. For example, writes at 0, 200 and 400 ms give three
        /// immediate Sets and one recheck near 900 ms, so a manifest that is still being written
        /// gets one more look after the writes stop.
        /// </summary>
        private void SignalManifestChanged()
        {
            m_Event.Set();
            lock (m_RecheckLock)
            {
                // Change restarts the due time and does not add a second timer, so only the latest
                // change schedules a recheck.
                m_RecheckTimer?.Change(PENDING_MANIFEST_RECHECK_DELAY_MS, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Timer callback that runs on a thread-pool thread; it produces the delayed second wakeup.
        /// </summary>
        private void OnDelayedRecheck()
        {
            lock (m_RecheckLock)
            {
                // Once Dispose has begun, the event may already be disposed, so the callback must
                // not touch it.
                if (m_bDisposed)
                {
                    return;
                }

                m_Event.Set();
            }
        }

        /// <summary>
        /// First marks disposal and disarms the timer under the lock, then stops the monitor so no
        /// new events arrive, and only then disposes the event and the timer.
        /// </summary>
        public void Dispose()
        {
            lock (m_RecheckLock)
            {
                m_bDisposed = true;
                m_RecheckTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            }

            m_pMonitor?.Dispose();
            m_pMonitor = null;
            m_Event.Dispose();
            m_RecheckTimer?.Dispose();
        }
    }

    /// <summary>
    /// Holds one watcher per steamapps folder. Any manifest being added, removed or changed in one
    /// of those folders wakes the loop.
    /// </summary>
    private sealed class ManifestInventoryWatcherGroup : IDisposable
    {
        private readonly Dictionary<string, ManifestInventoryWatcher> m_Watchers =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The loop uses this count to work out which range of wait indices belongs to inventory
        /// watchers and where the tracked-path handles start.
        /// </summary>
        public int Count => m_Watchers.Count;

        /// <summary>
        /// Blank paths are dropped, paths that have left the set are disposed, and new paths get a
        /// watcher; paths that are already watched are left untouched.
        /// </summary>
        public void SyncWatchPaths(IReadOnlyCollection<string> watchPaths)
        {
            HashSet<string> aTargetWatchPaths =
                new(watchPaths.Where(path => string.IsNullOrWhiteSpace(path) == false), StringComparer.OrdinalIgnoreCase);

            // Keys are materialised with ToArray so entries can be removed during the loop.
            foreach (string bWatchPath in m_Watchers.Keys.Except(aTargetWatchPaths, StringComparer.OrdinalIgnoreCase).ToArray())
            {
                m_Watchers[bWatchPath].Dispose();
                m_Watchers.Remove(bWatchPath);
            }

            foreach (string bWatchPath in aTargetWatchPaths)
            {
                if (m_Watchers.ContainsKey(bWatchPath) == false)
                {
                    m_Watchers.Add(bWatchPath, new ManifestInventoryWatcher(bWatchPath));
                }
            }
        }

        /// <summary>
        /// Sorting by path keeps the handle order stable between syncs. The loop only checks
        /// whether an index falls inside this range, so it does not matter which inventory watcher
        /// fired.
        /// </summary>
        public IReadOnlyList<WaitHandle> GetWaitHandles()
        {
            List<WaitHandle> aWaitHandles = [];
            aWaitHandles.AddRange(m_Watchers.OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase)
                .Select(pair => pair.Value.WaitHandle));
            return aWaitHandles;
        }

        public void Dispose()
        {
            foreach (ManifestInventoryWatcher bWatcher in m_Watchers.Values)
            {
                bWatcher.Dispose();
            }

            m_Watchers.Clear();
        }
    }

    /// <summary>
    /// Watches one steamapps folder for appmanifest_*.acf files. Its event stays silent if the
    /// monitor cannot be created or started.
    /// </summary>
    private sealed class ManifestInventoryWatcher : IDisposable
    {
        private readonly AutoResetEvent     m_Event = new(false);
        private readonly FileSystemMonitor? m_pMonitor;
        private readonly string             m_WatchPath;

        /// <summary>
        /// A watch path such as D:\Lib\steamapps is split into the parent D:\Lib and the folder
        /// name steamapps, which are passed to FileSystemMonitor together with the manifest file
        /// filter.
        /// </summary>
        public ManifestInventoryWatcher(string watchPath)
        {
            m_WatchPath = watchPath;
            string? aParentPath = Directory.GetParent(watchPath)?.FullName;
            string aAppsFolderName = Path.GetFileName(watchPath);
            // When there is no parent (a drive root) or the folder name is blank, no monitor is
            // created and the watcher's event never fires.
            if (string.IsNullOrWhiteSpace(aParentPath) || string.IsNullOrWhiteSpace(aAppsFolderName))
            {
                return;
            }

            FileSystemMonitor pMonitor = new(aParentPath, aAppsFolderName, "appmanifest_*.acf", HandleMonitorEvent);
            // A monitor that fails to start is disposed and not kept, so m_pMonitor stays null.
            if (pMonitor.Start() == false)
            {
                pMonitor.Dispose();
                return;
            }

            m_pMonitor = pMonitor;
        }

        public WaitHandle WaitHandle => m_Event;

        /// <summary>
        /// Every monitored event wakes the loop, whatever its kind, and that leads to a full
        /// rescan.
        /// </summary>
        private void HandleMonitorEvent(FileSystemMonitor.MonitorEvent monitorEvent)
        {
            _ = monitorEvent;
            m_Event.Set();
        }

        /// <summary>
        /// Disposes the monitor before the event so no callback sets a disposed event after
        /// shutdown begins.
        /// </summary>
        public void Dispose()
        {
            m_pMonitor?.Dispose();
            m_Event.Dispose();
        }
    }
}
