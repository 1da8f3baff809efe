/*
 * Keeps a live installed or uninstalled state for two sets of absolute paths: paths registered
 * through the watch APIs and target paths taken from the cloud presets. Each set is a
 * case-insensitive dictionary with its own lock. Each entry holds an optional FileSystemMonitor,
 * rooted at the path's drive root, and a three-state IsInstalled flag. Monitor callbacks, start,
 * rescan and cloud updates all recompute existence, and the two state-change methods report
 * Installed or Uninstalled only when the flag is first set or flips. Locks are held only for
 * dictionary access, and every dispose and every report happens after the lock is released. When a
 * cloud target is installed and its art is not cached yet, it is reported once without art and
 * again after the download finishes.
 */
using QECommon;
using QECommon.Feature;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;

namespace QuantumOSC.Features
{
    /// <summary>
    /// 平台自定义检测策略（Windows 实现）。
    /// 继承 <see cref="GameDetectorStrategyBase"/> 所确立的"扫描 + 监听"双阶段数据平面；
    /// 基于 <see cref="FileSystemMonitor"/> 对登记的每条路径进行监听。
    ///
    /// 角色：
    /// 1) 维护每条路径的存在性 ⇄ 安装语义映射，发出 Installed / Uninstalled 事件；
    /// 2) 按云配置预设维护额外的云端监听目标。
    /// </summary>
    [SupportedOSPlatform("windows")]
    public sealed class CustomStrategy : GameDetectorStrategyBase
    {
        #region 常量

        /// <summary>平台标识字符串（与 GAME_INFO.GamePlatform 一致）</summary>
        public const string PLATFORM_NAME = "Custom";

        /// <summary>缓存平台文件夹名</summary>
        private const string PLATFORM_FOLDER_NAME = "Custom";

        /// <summary>
        /// Per-path state for a locally registered target. A null Monitor means the path is not
        /// being watched right now (stopped, failed, or the root was missing), so a later start or
        /// rescan will try again. A null IsInstalled means the state was never evaluated, so the
        /// first evaluation always reports.
        /// </summary>
        private sealed class WatchRegistration
        {
            public FileSystemMonitor? Monitor { get; set; }
            public bool? IsInstalled { get; set; }
        }

        /// <summary>
        /// Cloud counterpart of WatchRegistration that also carries the plan metadata.
        /// OnCloudConfigApplied swaps that metadata in place when the plan changes, so a running
        /// monitor keeps its registration.
        /// </summary>
        private sealed class CloudWatchRegistration
        {
            public CloudWatchRegistration(CustomStrategyCloudPlan.CloudWatchMetadata metadata)
            {
                Metadata = metadata;
            }

            public FileSystemMonitor? Monitor { get; set; }
            public bool? IsInstalled { get; set; }
            public CustomStrategyCloudPlan.CloudWatchMetadata Metadata { get; set; }
        }

        #endregion

        #region 字段

        /// <summary>
        /// Keyed by full target path from the cloud plan, compared ignoring case, and read or
        /// written only under m_CloudWatcherLock. Entries stay in the dictionary while the strategy
        /// is stopped.
        /// </summary>
        private readonly Dictionary<string, CloudWatchRegistration> m_CloudWatches = new(StringComparer.OrdinalIgnoreCase);
        private readonly object m_CloudWatcherLock = new();
        /// <summary>
        /// Keyed by the result of GetFullPath, compared ignoring case, and accessed only under
        /// m_WatcherLock. This lock and the cloud lock are never nested in this class.
        /// </summary>
        private readonly Dictionary<string, WatchRegistration> m_Watchers = new(StringComparer.OrdinalIgnoreCase);
        private readonly object m_WatcherLock = new();

        #endregion

        #region 构造

        /// <summary>
        /// 构造函数
        /// </summary>
        public CustomStrategy(Action<GameDetectionStateChange> pOnStateChanged)
#pragma warning disable CS8620
            : base(pOnStateChanged, PLATFORM_NAME)
#pragma warning restore CS8620
        { }

        #endregion

        #region GameDetectorStrategyBase: Rescan & Lifecycle

        /// <inheritdoc />
        /// <remarks>
        /// Custom 没有可枚举的"安装目录"，无法批量扫描；本阶段降格为"路径存在性核对"。
        /// 通过调用 <c>RefreshGamePathAvailability()</c> 重新计算所有 watcher 的安装态，
        /// 并据此补发 <c>Installed</c> 与 <c>Uninstalled</c> 事件。
        /// </remarks>
        protected override void OnRescan(CancellationToken ct, Action onFinished)
        {
            // The finally block makes sure onFinished runs even when the refresh throws, so the
            // base class's rescan always completes.
            try
            {
                RefreshGamePathAvailability();
            }
            finally
            {
                onFinished?.Invoke();
            }
        }

        private protected override CloudArtFlag GetDefaultArtFlag()
        {
            return CloudArtFlag.ProcessIconOrCloudConfigUrl;
        }

        /// <summary>
        /// Rebuilds the cloud watch plan from the presets, diffs it against the metadata already
        /// registered, and then applies removals, additions and metadata changes. The dictionary is
        /// changed under the lock, and the side effects are collected into lists and run
        /// afterwards.
        /// </summary>
        private protected override void OnCloudConfigApplied(CloudPlatformOverride @override, IReadOnlyList<CloudGamePreset> presets)
        {
            base.OnCloudConfigApplied(@override, presets);
            IReadOnlyDictionary<string, CustomStrategyCloudPlan.CloudWatchMetadata> plan =
                CustomStrategyCloudPlan.BuildPlan(presets);
            // Read once. If the strategy starts after this point, the added registrations are
            // still in the dictionary, and OnStart's StartCloudWatchersIfStarted picks them up.
            bool started = IsStarted();
            Dictionary<string, CustomStrategyCloudPlan.CloudWatchMetadata> existingMetadata;
            lock (m_CloudWatcherLock)
            {
                // Takes a metadata snapshot under the lock so that ComputeDiff runs without
                // holding it.
                existingMetadata = new Dictionary<string, CustomStrategyCloudPlan.CloudWatchMetadata>(
                    m_CloudWatches.Count,
                    StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, CloudWatchRegistration> pair in m_CloudWatches)
                {
                    existingMetadata[pair.Key] = pair.Value.Metadata;
                }
            }

            CustomStrategyCloudPlan.CloudPlanDiff diff =
                CustomStrategyCloudPlan.ComputeDiff(existingMetadata, plan);
            List<(string FullTargetPath, CloudWatchRegistration Registration)> registrationsToStart = new();
            List<(string FullTargetPath, FileSystemMonitor? Monitor, bool WasInstalled, string ReportedPath)> registrationsToStop = new();
            List<string> reinstalledTargets = new();

            // An empty diff can still come with a changed platform override. When running,
            // installed cloud targets are re-emitted so that the current art policy is applied to
            // them.
            if (diff.AddedPaths.Count == 0 && diff.RemovedPaths.Count == 0 && diff.MetadataChangedPaths.Count == 0)
            {
                if (!started)
                {
                    return;
                }

                lock (m_CloudWatcherLock)
                {
                    foreach (KeyValuePair<string, CloudWatchRegistration> pair in m_CloudWatches)
                    {
                        if (pair.Value.IsInstalled == true)
                        {
                            reinstalledTargets.Add(pair.Key);
                        }
                    }
                }
            }
            else
            {
                lock (m_CloudWatcherLock)
                {
                    // The old metadata gives the reported path, so the Uninstalled report names
                    // the same path that the earlier Installed report used.
                    foreach (string fullTargetPath in diff.RemovedPaths)
                    {
                        if (m_CloudWatches.Remove(fullTargetPath, out CloudWatchRegistration? registration))
                        {
                            registrationsToStop.Add((
                                fullTargetPath,
                                registration.Monitor,
                                registration.IsInstalled == true,
                                ResolvePrimaryReportedPath(registration.Metadata, fullTargetPath)));
                        }
                    }

                    foreach (string fullTargetPath in diff.AddedPaths)
                    {
                        // Assumes every added path is a key of plan. The indexer throws if it is
                        // not.
                        CloudWatchRegistration registration = new(plan[fullTargetPath]);
                        m_CloudWatches[fullTargetPath] = registration;
                        if (started)
                        {
                            registrationsToStart.Add((fullTargetPath, registration));
                        }
                    }

                    // Only installed targets are re-emitted. An uninstalled target uses the new
                    // metadata the next time it becomes installed.
                    foreach (string fullTargetPath in diff.MetadataChangedPaths)
                    {
                        if (m_CloudWatches.TryGetValue(fullTargetPath, out CloudWatchRegistration? registration))
                        {
                            registration.Metadata = plan[fullTargetPath];
                            if (started && registration.IsInstalled == true)
                            {
                                reinstalledTargets.Add(fullTargetPath);
                            }
                        }
                    }
                }
            }

            // Runs stops first, then starts, then re-emits, all outside the lock. A removed target
            // that was installed gets a matching Uninstalled report after its monitor is disposed.
            foreach ((string fullTargetPath, FileSystemMonitor? monitor, bool wasInstalled, string reportedPath) in registrationsToStop)
            {
                monitor?.Dispose();
                if (wasInstalled)
                {
                    ReportUninstalled(reportedPath);
                }

                QEDebug.Log.Info($"[GameDetection] CloudConfig[{PLATFORM_NAME}]: removed cloud watch {fullTargetPath}.");
            }

            foreach ((string fullTargetPath, CloudWatchRegistration registration) in registrationsToStart)
            {
                StartCloudWatcher(fullTargetPath, registration);
            }

            foreach (string fullTargetPath in reinstalledTargets)
            {
                EmitCloudInstalled(fullTargetPath);
            }

            // A change to the art policy also affects locally watched paths, so their installed
            // entries are reported again as well.
            ReEmitLocalWatchersForArtPolicyChange();
            QEDebug.Log.Info(
                $"[GameDetection] CloudConfig[{PLATFORM_NAME}]: cloud watches added={diff.AddedPaths.Count}, removed={diff.RemovedPaths.Count}, metaChanged={diff.MetadataChangedPaths.Count}.");
        }

        /// <summary>
        /// Creates and attaches a monitor for one cloud target. It does nothing when the
        /// registration is no longer the one stored under the path, for example after a later
        /// config removed or replaced it, or when a monitor is already attached.
        /// </summary>
        private void StartCloudWatcher(string fullTargetPath, CloudWatchRegistration registration)
        {
            if (string.IsNullOrWhiteSpace(fullTargetPath))
            {
                return;
            }

            FileSystemMonitor? monitor = null;
            try
            {
                lock (m_CloudWatcherLock)
                {
                    if (!m_CloudWatches.TryGetValue(fullTargetPath, out CloudWatchRegistration? current) ||
                        !ReferenceEquals(current, registration))
                    {
                        return;
                    }

                    if (current.Monitor is not null)
                    {
                        return;
                    }
                }

                // For example, "C:\Games\a.exe" gives the root "C:\" and the listen path
                // "Games\a.exe". Watching from the drive root lets creation or deletion of parent
                // folders be noticed too.
                string watchRootPath = GetWatchRootPath(fullTargetPath);
                string listenPath = GetWatchTargetPath(fullTargetPath, watchRootPath);

                // A missing root, such as an absent drive, marks the target uninstalled and leaves
                // Monitor null, so RefreshCloudWatchersForRescan tries again later.
                if (string.IsNullOrWhiteSpace(watchRootPath) || !Directory.Exists(watchRootPath))
                {
                    OnCloudTargetInstallStateChanged(fullTargetPath, false);
                    return;
                }

                monitor = new FileSystemMonitor(
                    watchRootPath,
                    listenPath,
                    Path.GetFileName(fullTargetPath),
                    _ => OnCloudTargetPathChanged(fullTargetPath),
                    true);

                if (!monitor.Start())
                {
                    monitor.Dispose();
                    monitor = null;
                    OnCloudTargetInstallStateChanged(fullTargetPath, false);
                    return;
                }

                // Existence is checked only after Start succeeds, so a change that happens before
                // the check is still reflected in the state.
                OnCloudTargetInstallStateChanged(fullTargetPath, DetectorManager.IsGamePathAvailable(fullTargetPath));

                // The monitor is attached only if the same registration is still current.
                // Otherwise monitor stays non-null and the finally block disposes it. The same
                // happens after an exception.
                lock (m_CloudWatcherLock)
                {
                    if (m_CloudWatches.TryGetValue(fullTargetPath, out CloudWatchRegistration? current) &&
                        ReferenceEquals(current, registration))
                    {
                        current.Monitor = monitor;
                        monitor = null;
                    }
                }

                QEDebug.Log.Info($"[GameDetection] CloudConfig[{PLATFORM_NAME}]: start cloud watcher {fullTargetPath}.");
            }
            catch (Exception ex)
            {
                QEDebug.Log.Error($"[GameDetection] CloudConfig[{PLATFORM_NAME}]: failed to watch cloud target {fullTargetPath}. {ex.Message}");
                OnCloudTargetInstallStateChanged(fullTargetPath, false);
            }
            finally
            {
                monitor?.Dispose();
            }
        }

        /// <summary>
        /// The monitor's event argument is ignored, and existence is re-read from
        /// DetectorManager.IsGamePathAvailable on every change.
        /// </summary>
        private void OnCloudTargetPathChanged(string fullTargetPath)
        {
            OnCloudTargetInstallStateChanged(fullTargetPath, DetectorManager.IsGamePathAvailable(fullTargetPath));
        }

        private void OnCloudTargetInstallStateChanged(string fullTargetPath, bool isInstalled)
        {
            bool shouldEmit;
            string reportedPath;
            lock (m_CloudWatcherLock)
            {
                if (!m_CloudWatches.TryGetValue(fullTargetPath, out CloudWatchRegistration? registration))
                {
                    return;
                }

                // For example, null→false reports Uninstalled, false→false reports nothing, and
                // false→true reports Installed.
                shouldEmit = registration.IsInstalled is null || registration.IsInstalled.Value != isInstalled;
                registration.IsInstalled = isInstalled;
                // Resolved under the lock from the current metadata, so the report matches the
                // override list that was in force at the time of the transition.
                reportedPath = ResolvePrimaryReportedPath(registration.Metadata, fullTargetPath);
            }

            if (!shouldEmit)
            {
                return;
            }

            if (isInstalled)
            {
                EmitCloudInstalled(fullTargetPath);
            }
            else
            {
                ReportUninstalled(reportedPath);
            }
        }

        /// <summary>
        /// Reports a cloud target as installed, adding cloud art when the policy allows it and the
        /// metadata has both a URL and a hash. If the art is cached, it is used right away. If not,
        /// the target is reported without art and a download starts, and its result is posted to
        /// the detector thread.
        /// </summary>
        private void EmitCloudInstalled(string fullTargetPath)
        {
            CustomStrategyCloudPlan.CloudWatchMetadata metadata;
            lock (m_CloudWatcherLock)
            {
                if (!m_CloudWatches.TryGetValue(fullTargetPath, out CloudWatchRegistration? registration))
                {
                    return;
                }

                metadata = registration.Metadata;
            }

            // If either the URL or the hash is blank, or the policy forbids cloud art, any art
            // cached for this metadata is deleted before the report.
            bool hasCloudArt = AllowsCloudConfigUrlArt() && !String.IsNullOrWhiteSpace(metadata.ArtUrl) && !String.IsNullOrWhiteSpace(metadata.ArtHash);
            if (!hasCloudArt)
            {
                DeleteCachedCloudArt(metadata);
            }

            string artPath = String.Empty;
            string artHash = String.Empty;
            bool needsDownload = false;

            if (hasCloudArt)
            {
                if (GameDetectionCloudArtCache.TryGetCachedPath(metadata.ArtHash!, metadata.ArtUrl!, out string cachedPath))
                {
                    artPath = cachedPath;
                    artHash = metadata.ArtHash!;
                }
                else
                {
                    needsDownload = true;
                }
            }

            EmitGameInfo(fullTargetPath, metadata, artPath, artHash);

            if (needsDownload)
            {
                string url = metadata.ArtUrl!;
                string hash = metadata.ArtHash!;
                GameDetectionCloudArtCache.EnsureCachedAsync(
                    url,
                    hash,
                    cachedPath => PostToDetectorThread(() => OnCloudArtReady(fullTargetPath, url, hash, cachedPath)));
            }
        }

        /// <summary>
        /// Ignores a finished download if the strategy has stopped, the target was removed or is no
        /// longer installed, or the metadata now names a different URL (compared exactly) or hash
        /// (compared ignoring case). In each of these cases a newer report or a removal has
        /// replaced it.
        /// </summary>
        private void OnCloudArtReady(string fullTargetPath, string url, string expectedHash, string cachedArtPath)
        {
            if (!IsStarted())
            {
                return;
            }

            CustomStrategyCloudPlan.CloudWatchMetadata metadata;
            lock (m_CloudWatcherLock)
            {
                if (!m_CloudWatches.TryGetValue(fullTargetPath, out CloudWatchRegistration? registration))
                {
                    return;
                }

                if (registration.IsInstalled != true)
                {
                    return;
                }

                if (!string.Equals(registration.Metadata.ArtUrl, url, StringComparison.Ordinal) ||
                    !string.Equals(registration.Metadata.ArtHash, expectedHash, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                metadata = registration.Metadata;
            }

            // Checked again here because the art policy can change while the download is running.
            if (!AllowsCloudConfigUrlArt())
            {
                return;
            }

            EmitGameInfo(fullTargetPath, metadata, cachedArtPath, expectedHash);
        }

        /// <summary>
        /// Path always stays the watched full target path, and the override list only fills
        /// RelocatePathList and the display name. For example, an override list ["",
        /// "D:\X\game.exe"] with no DisplayName gives the name "game.exe", keeping the extension,
        /// unlike local entries.
        /// </summary>
        private void EmitGameInfo(
            string fullTargetPath,
            CustomStrategyCloudPlan.CloudWatchMetadata metadata,
            string artPath,
            string artHash)
        {
            string[] relocatePathList = ResolveReportedPathList(metadata, fullTargetPath);
            string primaryReportedPath = relocatePathList.FirstOrDefault(item => !string.IsNullOrEmpty(item))
                                         ?? fullTargetPath;

            GAME_INFO info = new()
            {
                Name = string.IsNullOrEmpty(metadata.DisplayName) ? Path.GetFileName(primaryReportedPath) : metadata.DisplayName,
                Path = fullTargetPath,
                RelocatePathList = relocatePathList,
                ArtPath = artPath,
                ArtHash = artHash,
                ArtType = GameArtType.CDN_IMAGE,
                LinkedProfileId = metadata.DefaultProfileId,
                GamePlatform = PLATFORM_NAME,
                Removed = false,
                Uninstalled = false,
                CreateTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };
            // The art mask is applied last, so it acts on the art fields that were just chosen.
            info = ApplyCloudArtMask(info);
            ReportInstalled(in info);
        }

        /// <summary>
        /// Builds the cache path from the same hash and URL pair that TryGetCachedPath uses, and
        /// does nothing unless both are non-blank.
        /// </summary>
        private static void DeleteCachedCloudArt(CustomStrategyCloudPlan.CloudWatchMetadata metadata)
        {
            if (String.IsNullOrWhiteSpace(metadata.ArtUrl) || String.IsNullOrWhiteSpace(metadata.ArtHash))
            {
                return;
            }

            string cachePath = GameDetectionCloudArtCache.BuildCachePath(metadata.ArtHash, metadata.ArtUrl);
            if (!String.IsNullOrWhiteSpace(cachePath))
            {
                GameDetectionCloudArtCache.DeleteCachedArt(cachePath);
            }
        }

        /// <summary>
        /// Returns a copy of a non-empty override list, otherwise a single-element array holding
        /// the target path. Null metadata falls through to the single-path case.
        /// </summary>
        private static string[] ResolveReportedPathList(CustomStrategyCloudPlan.CloudWatchMetadata metadata, string fullTargetPath)
        {
            if (metadata is not null && metadata.OverridePathList.Count > 0)
            {
                return metadata.OverridePathList.ToArray();
            }

            return new[] { fullTargetPath };
        }

        /// <summary>
        /// Returns the first non-empty entry of the reported list, or the target path itself when
        /// every entry is empty.
        /// </summary>
        private static string ResolvePrimaryReportedPath(CustomStrategyCloudPlan.CloudWatchMetadata metadata, string fullTargetPath)
        {
            return ResolveReportedPathList(metadata, fullTargetPath)
                .FirstOrDefault(item => !string.IsNullOrEmpty(item))
                   ?? fullTargetPath;
        }

        /// <summary>
        /// Takes a snapshot under the lock and starts each watcher outside it. StartCloudWatcher
        /// skips entries that already have a monitor or are stale.
        /// </summary>
        private void StartCloudWatchersIfStarted()
        {
            List<(string FullTargetPath, CloudWatchRegistration Registration)> registrations = new();
            lock (m_CloudWatcherLock)
            {
                foreach (KeyValuePair<string, CloudWatchRegistration> pair in m_CloudWatches)
                {
                    registrations.Add((pair.Key, pair.Value));
                }
            }

            foreach ((string fullTargetPath, CloudWatchRegistration registration) in registrations)
            {
                StartCloudWatcher(fullTargetPath, registration);
            }
        }

        /// <summary>
        /// Only detaches the monitors. Registrations and IsInstalled stay, so stopping reports
        /// nothing, and a restart reports only targets whose state differs.
        /// </summary>
        private void StopCloudWatchers()
        {
            List<FileSystemMonitor> monitorsToDispose = new();
            lock (m_CloudWatcherLock)
            {
                foreach (CloudWatchRegistration registration in m_CloudWatches.Values)
                {
                    if (registration.Monitor is not null)
                    {
                        monitorsToDispose.Add(registration.Monitor);
                        registration.Monitor = null;
                    }
                }
            }

            foreach (FileSystemMonitor monitor in monitorsToDispose)
            {
                monitor.Dispose();
            }
        }

        /// <summary>
        /// Builds a fresh GAME_INFO for each installed local path, so the art choice and the mask
        /// follow the current policy.
        /// </summary>
        private void ReEmitLocalWatchersForArtPolicyChange()
        {
            if (!IsStarted())
            {
                return;
            }

            List<string> installedTargets = new();
            lock (m_WatcherLock)
            {
                foreach (KeyValuePair<string, WatchRegistration> pair in m_Watchers)
                {
                    if (pair.Value.IsInstalled == true)
                    {
                        installedTargets.Add(pair.Key);
                    }
                }
            }

            foreach (string fullTargetPath in installedTargets)
            {
                GAME_INFO info = CreateInstalledGameInfo(fullTargetPath);
                ReportInstalled(in info);
            }
        }

        /// <summary>
        /// Sorts cloud entries into three groups: no monitor means start one, installed means
        /// re-emit, and monitored but not installed means re-check existence, which is done while
        /// the lock is held.
        /// </summary>
        private void RefreshCloudWatchersForRescan()
        {
            List<(string FullTargetPath, CloudWatchRegistration Registration)> registrationsToStart = new();
            List<string> reinstalledTargets = new();
            List<(string FullTargetPath, bool IsInstalled)> stateUpdates = new();
            lock (m_CloudWatcherLock)
            {
                foreach (KeyValuePair<string, CloudWatchRegistration> pair in m_CloudWatches)
                {
                    if (pair.Value.Monitor is null)
                    {
                        registrationsToStart.Add((pair.Key, pair.Value));
                        continue;
                    }

                    if (pair.Value.IsInstalled == true)
                    {
                        reinstalledTargets.Add(pair.Key);
                        continue;
                    }

                    stateUpdates.Add((pair.Key, DetectorManager.IsGamePathAvailable(pair.Key)));
                }
            }

            foreach ((string fullTargetPath, CloudWatchRegistration registration) in registrationsToStart)
            {
                StartCloudWatcher(fullTargetPath, registration);
            }

            foreach ((string fullTargetPath, bool isInstalled) in stateUpdates)
            {
                OnCloudTargetInstallStateChanged(fullTargetPath, isInstalled);
            }

            foreach (string fullTargetPath in reinstalledTargets)
            {
                EmitCloudInstalled(fullTargetPath);
            }
        }

        #endregion

        #region GameDetectorStrategyBase: Watch APIs

        /// <inheritdoc />
        public override void WatchGamePath(string targetPath)
        {
            // TryAdd keeps an existing registration, so a repeated call does not reset its state.
            // Before start, the path is only recorded, and OnStart begins the watching.
            if (string.IsNullOrWhiteSpace(targetPath))
            {
                return;
            }

            string fullTargetPath = GetFullPath(targetPath);
            if (string.IsNullOrWhiteSpace(fullTargetPath))
            {
                return;
            }

            lock (m_WatcherLock)
            {
                m_Watchers.TryAdd(fullTargetPath, new WatchRegistration());
            }

            if (!IsStarted())
            {
                return;
            }

            StartWatcher(fullTargetPath);
        }

        /// <inheritdoc />
        public override void UnwatchGamePath(string targetPath)
        {
            // Removes the registration and disposes its monitor without reporting Uninstalled.
            RemoveWatcher(targetPath, reportStateChanged: false);
        }

        /// <inheritdoc />
        public override void RefreshGameListWatcher(GAME_INFO[] gameInfos)
        {
            // Brings the watch set in line with gameInfos. Watched paths missing from the list are
            // dropped, watched paths marked Removed are dropped, and unwatched paths that are not
            // Removed are added. The snapshot keeps the removals and additions from changing the
            // set being iterated.
            Dictionary<string, WatchRegistration> snapshot;
            lock (m_WatcherLock)
            {
                snapshot = new Dictionary<string, WatchRegistration>(m_Watchers, StringComparer.OrdinalIgnoreCase);
            }

            foreach (string fullTargetPath in snapshot.Keys
                                                      .Except(gameInfos.Select(gi => GetFullPath(gi.Path)),
                                                              StringComparer.OrdinalIgnoreCase))
            {
                RemoveWatcher(fullTargetPath, reportStateChanged: false);
            }

            foreach (GAME_INFO gameInfo in gameInfos)
            {
                if (string.IsNullOrWhiteSpace(gameInfo.Path))
                {
                    continue;
                }

                string fullTargetPath = GetFullPath(gameInfo.Path);
                if (snapshot.ContainsKey(fullTargetPath))
                {
                    if (gameInfo.Removed)
                    {
                        // Passes the raw path, and RemoveWatcher normalizes it again with
                        // GetFullPath.
                        RemoveWatcher(gameInfo.Path, reportStateChanged: false);
                    }
                    continue;
                }

                if (gameInfo.Removed)
                {
                    continue;
                }

                WatchGamePath(gameInfo.Path);
            }
        }

        /// <inheritdoc />
        public override void RefreshGamePathAvailability()
        {
            // Recreates every local monitor, so a root that has appeared since the last start gets
            // watched. IsInstalled is kept, so only real changes are reported. It then refreshes
            // the cloud watchers.
            if (!IsStarted())
            {
                return;
            }

            List<string> watchedTargets;
            List<FileSystemMonitor> monitorsToDispose = new();

            lock (m_WatcherLock)
            {
                watchedTargets = m_Watchers.Keys.ToList();
                foreach (string targetPath in watchedTargets)
                {
                    WatchRegistration registration = m_Watchers[targetPath];
                    if (registration.Monitor is not null)
                    {
                        monitorsToDispose.Add(registration.Monitor);
                    }
                    registration.Monitor = null;
                }
            }

            foreach (FileSystemMonitor monitor in monitorsToDispose)
            {
                monitor.Dispose();
            }

            foreach (string targetPath in watchedTargets)
            {
                StartWatcher(targetPath);
            }

            RefreshCloudWatchersForRescan();
        }

        #endregion

        #region GameDetectorStrategyBase: Run Lifecycle

        /// <inheritdoc />
        protected override bool OnStart()
        {
            // Always returns true. A path that fails to watch is recorded as not installed and
            // does not fail the start.
            List<string> watchTargets;
            lock (m_WatcherLock)
            {
                watchTargets = m_Watchers.Keys.ToList();
            }

            foreach (string targetPath in watchTargets)
            {
                StartWatcher(targetPath);
            }

            StartCloudWatchersIfStarted();
            return true;
        }

        /// <inheritdoc />
        protected override void OnStop()
        {
            // Disposes the monitors but keeps the registrations and their states, the same way the
            // cloud watchers are handled.
            List<FileSystemMonitor> monitorsToDispose = new();
            lock (m_WatcherLock)
            {
                foreach (string targetPath in m_Watchers.Keys.ToArray())
                {
                    WatchRegistration registration = m_Watchers[targetPath];
                    if (registration.Monitor is not null)
                    {
                        monitorsToDispose.Add(registration.Monitor);
                    }
                    registration.Monitor = null;
                }
            }

            foreach (FileSystemMonitor monitor in monitorsToDispose)
            {
                monitor.Dispose();
            }

            StopCloudWatchers();
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// Unlike StartCloudWatcher, this does not check which registration object is stored. If
        /// the path is not registered, the state call returns early, the monitor is never attached,
        /// and the finally block disposes it.
        /// </summary>
        private void StartWatcher(string targetPath)
        {
            if (string.IsNullOrWhiteSpace(targetPath))
            {
                return;
            }

            string fullTargetPath = GetFullPath(targetPath);
            if (string.IsNullOrWhiteSpace(fullTargetPath))
            {
                return;
            }

            FileSystemMonitor? monitor = null;
            try
            {
                lock (m_WatcherLock)
                {
                    // An existing monitor means the path is already watched, and returning here
                    // avoids a second monitor on the same path.
                    if (m_Watchers.TryGetValue(fullTargetPath, out WatchRegistration? existing) && existing.Monitor != null)
                    {
                        return;
                    }
                }

                string watchRootPath = GetWatchRootPath(fullTargetPath);
                string listenPath = GetWatchTargetPath(fullTargetPath, watchRootPath);

                if (string.IsNullOrWhiteSpace(watchRootPath) || !Directory.Exists(watchRootPath))
                {
                    OnTargetInstallStateChanged(fullTargetPath, false);
                    return;
                }

                monitor = new FileSystemMonitor(
                    watchRootPath,
                    listenPath,
                    Path.GetFileName(fullTargetPath),
                    _ => OnTargetPathChanged(fullTargetPath),
                    true);

                // 首次启动上报由 OnTargetInstallStateChanged 在 IsInstalled 从空
                // 翻转为 true 时统一触发，避免在持锁期间回调外部代码。
                if (!monitor.Start())
                {
                    monitor.Dispose();
                    OnTargetInstallStateChanged(fullTargetPath, false);
                    return;
                }


                OnTargetInstallStateChanged(fullTargetPath, DetectorManager.IsGamePathAvailable(fullTargetPath));

                lock (m_WatcherLock)
                {
                    if (m_Watchers.TryGetValue(fullTargetPath, out WatchRegistration? existing))
                    {
                        existing.Monitor = monitor;
                        monitor = null;
                    }
                }

                QEDebug.Log.Info("[GameDetection] Start watcher:" + fullTargetPath);
            }
            catch (Exception ex)
            {
                QEDebug.Log.Error($"[GameDetection] Failed to watch custom target path: {fullTargetPath}. {ex.Message}");
                OnTargetInstallStateChanged(fullTargetPath, false);
            }
            finally
            {
                monitor?.Dispose();
            }
        }

        /// <summary>
        /// The log line is written even when the path was not registered. Disposal happens after
        /// the lock is released.
        /// </summary>
        private void RemoveWatcher(string targetPath, bool reportStateChanged)
        {
            if (string.IsNullOrWhiteSpace(targetPath))
            {
                return;
            }

            string fullTargetPath = GetFullPath(targetPath);
            FileSystemMonitor? monitorToDispose = null;
            lock (m_WatcherLock)
            {
                if (!m_Watchers.Remove(fullTargetPath, out WatchRegistration? registration))
                { registration = null; }

                monitorToDispose = registration?.Monitor;
                QEDebug.Log.Info("[GameDetection] Remove watcher:" + fullTargetPath);
            }

            monitorToDispose?.Dispose();
        }

        private void OnTargetPathChanged(string targetPath)
        {
            OnTargetInstallStateChanged(targetPath, DetectorManager.IsGamePathAvailable(targetPath));
        }

        /// <summary>
        /// Uses the same transition rule as the cloud version: report on the first evaluation or on
        /// a flip, then report outside the lock.
        /// </summary>
        private void OnTargetInstallStateChanged(string targetPath, bool isInstalled)
        {
            bool shouldEmit = false;

            lock (m_WatcherLock)
            {
                if (!m_Watchers.TryGetValue(targetPath, out WatchRegistration? registration))
                {
                    return;
                }

                shouldEmit = registration.IsInstalled is null || registration.IsInstalled.Value != isInstalled;
                registration.IsInstalled = isInstalled;
            }

            if (!shouldEmit)
            {
                return;
            }

            if (isInstalled)
            {
                GAME_INFO info = CreateInstalledGameInfo(targetPath);
                ReportInstalled(in info);
            }
            else
            {
                ReportUninstalled(targetPath);
            }
        }

        /// <summary>
        /// When the policy allows it, art comes from the executable's icon. If extraction gives no
        /// path, an icon already cached for this path is used instead. The name drops the
        /// extension, so "C:\Games\a.exe" gives "a". When no art path is found, ArtType is NONE.
        /// </summary>
        private GAME_INFO CreateInstalledGameInfo(string targetPath)
        {
            string fullTargetPath = GetFullPath(targetPath);
            string artPath = string.Empty;
            string artHash = string.Empty;

            if (AllowsProcessIconArt())
            {
                ExecutableIconArtInfo iconArt = ExecutableIconArt.TryCreateArtInfo(
                    fullTargetPath,
                    "Custom",
                    "Custom");
                if (string.IsNullOrWhiteSpace(iconArt.Path))
                {
                    string cachedArtPath = ExecutableIconArt.BuildArtCachePath(
                        fullTargetPath,
                        "Custom");
                    if (File.Exists(cachedArtPath))
                    {
                        iconArt = new ExecutableIconArtInfo(
                            cachedArtPath,
                            UtilEncrypt.ComputeSHA256(cachedArtPath));
                    }
                }

                artPath = iconArt.Path;
                artHash = iconArt.Hash;
            }

            GAME_INFO info = new()
            {
                Name = Path.GetFileNameWithoutExtension(fullTargetPath),
                Path = fullTargetPath,
                ArtPath = artPath,
                ArtHash = artHash,
                ArtType = string.IsNullOrEmpty(artPath) ? GameArtType.NONE : GameArtType.PROCESS_ICON,
                LinkedProfileId = string.Empty,
                Uninstalled = false,
                Removed = false,
                GamePlatform = PLATFORM_NAME,
                CreateTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
            };

            return ApplyCloudArtMask(info);
        }

        /// <summary>
        /// When GetFullPath throws, the input is returned unchanged, so the caller still gets a
        /// usable dictionary key.
        /// </summary>
        private static string GetFullPath(string targetPath)
        {
            try
            {
                return Path.GetFullPath(targetPath);
            }
            catch (Exception ex)
            {
                QEDebug.Log.Warning($"[GameDetection] Path.GetFullPath failed. targetPath='{targetPath}', error={ex.Message}");
                return targetPath;
            }
        }

        /// <summary>
        /// For example, "C:\Games\a.exe" gives "C:\". A null result from GetPathRoot becomes empty,
        /// and callers treat empty as a missing root.
        /// </summary>
        internal static string GetWatchRootPath(string fullTargetPath)
        {
            return Path.GetPathRoot(fullTargetPath) ?? string.Empty;
        }

        /// <summary>
        /// Returns the part of the path after the root, without leading separators. For example,
        /// "C:\Games\a.exe" with the root "C:\" gives "Games\a.exe". It returns empty when either
        /// argument is blank or the path does not start with the root.
        /// </summary>
        internal static string GetWatchTargetPath(string fullTargetPath, string watchRootPath)
        {
            if (string.IsNullOrWhiteSpace(fullTargetPath) || string.IsNullOrWhiteSpace(watchRootPath))
            {
                return string.Empty;
            }

            if (!fullTargetPath.StartsWith(watchRootPath, StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            return fullTargetPath[watchRootPath.Length..].TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        #endregion
    }
}
