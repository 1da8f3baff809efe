/*
 * Runs a Windows game detector's detection loop on a background task, lets callers ask for a
 * manual rescan that wakes that loop, and builds file-system watch settings for tracked game
 * paths. OnStart creates a cancellation source and starts the derived RunDetectionLoop through a
 * wrapper, and OnStop cancels it, waits for it, then disposes it. OnRescan queues a completion
 * callback and sets an event. The loop waits in WaitForChange and later calls
 * CompletePendingManualRescanRequests, which reports status and runs the queued callbacks.
 * TrackedGamePathWatcherGroup keeps one monitor per tracked path and merges their change notices
 * into one event that the loop can add to its wait set.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace QuantumOSC.Features
{
    [SupportedOSPlatform( "windows" )]
    public abstract class WindowsGameDetectorStrategyBase : GameDetectorStrategyBase
    {
        /// <summary>
        /// WaitHandle.WaitAny accepts at most 64 handles, so both WaitForChange overloads check the
        /// list against this before waiting.
        /// </summary>
        private const int WAIT_HANDLE_LIMIT = 64;

        private readonly string m_DetectorDisplayName;
        /// <summary>
        /// Set together with m_pDetectionLoopTask under m_DetectionLoopLock in OnStart and cleared
        /// together in OnStop; a non-null task means a loop is running.
        /// </summary>
        private CancellationTokenSource? m_pDetectionLoopCancellationTokenSource;
        private Task? m_pDetectionLoopTask;
        private readonly object m_ManualRescanStateLock = new();
        /// <summary>
        /// Callbacks from OnRescan that wait for the next CompletePendingManualRescanRequests;
        /// guarded by m_ManualRescanStateLock.
        /// </summary>
        private readonly List<Action> m_PendingManualRescanCallbacks = new();
        private readonly object m_DetectionLoopLock = new();
        /// <summary>
        /// AutoResetEvent: several OnRescan calls before the loop waits produce one wakeup, and the
        /// event resets itself when WaitAny returns on it.
        /// </summary>
        private readonly AutoResetEvent m_ManualRescanEvent = new( false );

        /// <summary>
        /// Runs on a thread-pool task and must return once ct is cancelled, because OnStop blocks
        /// until it does.
        /// </summary>
        protected abstract void RunDetectionLoop( CancellationToken ct );

        protected WindowsGameDetectorStrategyBase( Action<GameDetectionStateChange> pOnStateChanged, string platformName )
            : base( pOnStateChanged, platformName )
        {
            QEDebug.QE.Verify( !string.IsNullOrWhiteSpace( platformName ) );
            m_DetectorDisplayName = platformName;
        }

        protected sealed override bool OnStart()
        {
            // Created before taking the lock and disposed on every failure path below, so a failed
            // start keeps no source.
            CancellationTokenSource detectionLoopCancellationTokenSource = new();

            lock( m_DetectionLoopLock )
            {
                if( m_pDetectionLoopTask != null )
                {
                    detectionLoopCancellationTokenSource.Dispose();
                    QEDebug.Log.Error( $"[GameDetection] {m_DetectorDisplayName} detection loop already started." );
                    return false;
                }

                // This hook runs inside the lock, before the task exists; returning false stores
                // nothing, so a later OnStart can try again.
                if( !OnBeforeStartDetectionLoop() )
                {
                    detectionLoopCancellationTokenSource.Dispose();
                    QEDebug.Log.Error( $"[GameDetection] {m_DetectorDisplayName} pre-start detection loop initialization failed." );
                    return false;
                }

                try
                {
                    m_pDetectionLoopCancellationTokenSource = detectionLoopCancellationTokenSource;
                    // The token is also passed to Task.Run, so a task cancelled before it starts
                    // never enters RunDetectionLoopCore and ends as cancelled.
                    m_pDetectionLoopTask = Task.Run(
                        () => RunDetectionLoopCore( detectionLoopCancellationTokenSource.Token ),
                        detectionLoopCancellationTokenSource.Token );
                }
                catch
                {
                    // Undoes whatever OnBeforeStartDetectionLoop set up, then rethrows the
                    // Task.Run failure.
                    OnAfterStopDetectionLoop();
                    detectionLoopCancellationTokenSource.Dispose();
                    throw;
                }
            }

            return true;
        }

        protected sealed override void OnStop()
        {
            CancellationTokenSource? detectionLoopCancellationTokenSource;
            Task? detectionLoopTask;

            // Fields are detached under the lock so a repeated OnStop finds nothing to stop; the
            // blocking wait below happens outside the lock.
            lock( m_DetectionLoopLock )
            {
                detectionLoopCancellationTokenSource = m_pDetectionLoopCancellationTokenSource;
                detectionLoopTask = m_pDetectionLoopTask;
                m_pDetectionLoopCancellationTokenSource = null;
                m_pDetectionLoopTask = null;
            }

            if( detectionLoopCancellationTokenSource == null || detectionLoopTask == null )
            {
                return;
            }

            try
            {
                detectionLoopCancellationTokenSource.Cancel();
                // Blocks the caller until the loop returns; an OperationCanceledException is
                // swallowed, while any other loop exception propagates after the finally block.
                detectionLoopTask.GetAwaiter().GetResult();
            }
            catch( OperationCanceledException )
            {
            }
            finally
            {
                // Runs even when the loop faulted, so the source is disposed and the stop hook
                // runs in both cases.
                detectionLoopCancellationTokenSource.Dispose();
                OnAfterStopDetectionLoop();
            }
        }

        protected sealed override void OnRescan( CancellationToken ct, Action? onFinished )
        {
            // An already-cancelled request finishes at once on the caller's thread without
            // queueing and without waking the loop.
            if( ct.IsCancellationRequested )
            {
                onFinished?.Invoke();
                return;
            }

            lock( m_ManualRescanStateLock )
            {
                if( onFinished != null )
                {
                    m_PendingManualRescanCallbacks.Add( onFinished );
                }
            }

            // The event is set even when onFinished is null, so a rescan with no callback still
            // wakes the loop.
            m_ManualRescanEvent.Set();
        }

        /// <summary>
        /// Handle order is fixed: index 0 is cancellation, 1 is the manual rescan event, and 2
        /// onward are the caller's handles in order. With two extra handles, a signal on the second
        /// returns 3; a timeout returns WaitHandle.WaitTimeout.
        /// </summary>
        protected int WaitForChange( CancellationToken ct, IReadOnlyCollection<WaitHandle> additionalWaitHandles, int millisecondsTimeout = Timeout.Infinite )
        {
            QEDebug.QE.Verify( additionalWaitHandles != null );

            List<WaitHandle> waitHandles = [ ct.WaitHandle, m_ManualRescanEvent ];
            waitHandles.AddRange( additionalWaitHandles! );

            QEDebug.QE.Verify( waitHandles.Count <= WAIT_HANDLE_LIMIT, $"[GameDetection] Wait handle count exceeds {WAIT_HANDLE_LIMIT}." );
            return WaitHandle.WaitAny( waitHandles.ToArray(), millisecondsTimeout );
        }

        /// <summary>
        /// Meaningful only for results of the instance WaitForChange, where index 1 is always
        /// m_ManualRescanEvent.
        /// </summary>
        internal static bool IsManualRescanWaitResult( int waitResult )
        {
            return waitResult == 1;
        }

        /// <summary>
        /// Adds neither cancellation nor the rescan event, so returned indexes map straight onto
        /// the caller's collection; it needs at least one handle.
        /// </summary>
        internal static int WaitForChange( IReadOnlyCollection<WaitHandle> waitHandles, int millisecondsTimeout )
        {
            QEDebug.QE.Verify( waitHandles != null );
            QEDebug.QE.Verify( waitHandles!.Count > 0 );
            QEDebug.QE.Verify( waitHandles.Count <= WAIT_HANDLE_LIMIT, $"[GameDetection] Wait handle count exceeds {WAIT_HANDLE_LIMIT}." );

            return WaitHandle.WaitAny( [ .. waitHandles ], millisecondsTimeout );
        }

        /// <summary>
        /// Completes pending manual rescan requests using the current game-list snapshot.
        /// </summary>
        protected void CompletePendingManualRescanRequests()
        {
            Action[] rescanCallbacks;

            lock( m_ManualRescanStateLock )
            {
                if( m_PendingManualRescanCallbacks.Count == 0 )
                {
                    return;
                }

                // Taking a snapshot and clearing it under the lock lets the callbacks run outside
                // it; OnRescan calls that arrive meanwhile wait for the next completion.
                rescanCallbacks = m_PendingManualRescanCallbacks.ToArray();
                m_PendingManualRescanCallbacks.Clear();
            }

            // Status is reported once per batch, before any callback runs, and not at all when
            // nothing was queued.
            ReportGameListStatus();

            foreach( var rescanCallback in rescanCallbacks )
            {
                // Each callback is isolated, so a throwing one is logged as a warning and the rest
                // still run.
                try
                {
                    rescanCallback();
                }
                catch( Exception ex )
                {
                    QEDebug.Log.Warning( $"[GameDetection] {m_DetectorDisplayName} manual rescan callback failed. {ex.Message}" );
                }
            }
        }

        protected virtual void ReportGameListStatus()
        {
            // Default no-op. Do nothing.
        }

        protected bool TryRefreshTrackedGamePathAvailability( Func<CancellationToken, IReadOnlyCollection<string>> refreshAction, out IReadOnlyCollection<string> watchPaths )
        {
            // Stays empty whenever the method returns false.
            watchPaths = Array.Empty<string>();

            if( !IsStarted() )
            {
                QEDebug.Log.Error( $"[GameDetection] {m_DetectorDisplayName} refresh tracked game paths failed because detector is not started." );
                return false;
            }

            try
            {
                // Runs synchronously on the calling thread with no cancellation; any exception is
                // logged and turned into false.
                watchPaths = refreshAction( CancellationToken.None );
                return true;
            }
            catch( Exception ex )
            {
                QEDebug.Log.Error( $"[GameDetection] Windows {m_DetectorDisplayName} refresh tracked game paths failed. {ex.Message}" );

            }

            return false;
        }

        internal static IReadOnlyCollection<string> CollectTrackedGameWatchPaths(
            IReadOnlyDictionary<string, QECommon.GAME_INFO> installedGames,
            IReadOnlyDictionary<string, QECommon.GAME_INFO> unavailableGames )
        {
            // Case-insensitive set, so "C:\Games\A" in installedGames and "c:\games\a" in
            // unavailableGames yield one entry, keeping the casing added first.
            HashSet<string> trackedPaths = new( StringComparer.OrdinalIgnoreCase );

            foreach( string gamePath in installedGames.Keys )
            {
                if( !string.IsNullOrWhiteSpace( gamePath ) )
                {
                    trackedPaths.Add( gamePath );
                }
            }

            foreach( string gamePath in unavailableGames.Keys )
            {
                if( !string.IsNullOrWhiteSpace( gamePath ) )
                {
                    trackedPaths.Add( gamePath );
                }
            }

            return [ .. trackedPaths ];
        }

        internal static bool TryBuildTrackedGameDirectoryWatchArguments(
            string gamePath,
            out TrackedGameWatchArguments watchArguments )
        {
            // Directory policy: filter "*" and no content-change monitoring, targeting the full
            // game path.
            watchArguments = default;

            if( !TryGetFullGamePath( gamePath, out string fullGamePath ) )
            {
                return false;
            }

            if( !TryGetWatchRootPath( fullGamePath, out string watchRootPath ) )
            {
                return false;
            }

            return TryBuildTrackedGameWatchArgumentsCore(
                fullGamePath,
                watchRootPath,
                includeLeafPath: true,
                contentFilter: "*",
                monitorContentChanges: false,
                out watchArguments );
        }

        internal static bool TryBuildTrackedGameFileWatchArguments(
            string gamePath,
            out TrackedGameWatchArguments watchArguments )
        {
            watchArguments = default;

            if( !TryGetFullGamePath( gamePath, out string fullGamePath ) )
            {
                return false;
            }

            if( !TryGetWatchRootPath( fullGamePath, out string watchRootPath ) )
            {
                return false;
            }

            // File policy: the filter is the leaf name. For "D:\Games\X\game.exe" the root is
            // "D:\", the target "Games\X\game.exe", and the filter "game.exe", with content
            // changes monitored.
            string contentFilter = Path.GetFileName( fullGamePath );

            if( string.IsNullOrWhiteSpace( contentFilter ) )
            {
                return false;
            }

            return TryBuildTrackedGameWatchArgumentsCore(
                fullGamePath,
                watchRootPath,
                includeLeafPath: true,
                contentFilter: contentFilter,
                monitorContentChanges: true,
                out watchArguments );
        }

        private static bool TryBuildTrackedGameWatchArgumentsCore(
            string fullGamePath,
            string watchRootPath,
            bool includeLeafPath,
            string contentFilter,
            bool monitorContentChanges,
            out TrackedGameWatchArguments watchArguments )
        {
            watchArguments = default;

            // watch 対象は、directory policy ならゲーム配置ディレクトリ、file policy ならファイル自身の変更検知に使う。
            string? watchTargetDirectoryPath = includeLeafPath
                ? fullGamePath
                : Path.GetDirectoryName( fullGamePath );

            // Path.GetDirectoryName returns null for a root path, which ends up here as false.
            if( string.IsNullOrWhiteSpace( watchTargetDirectoryPath ) )
            {
                return false;
            }

            // The target must start with its own root (case-insensitive); otherwise no relative
            // path can be cut from it.
            if( !watchTargetDirectoryPath.StartsWith( watchRootPath, StringComparison.OrdinalIgnoreCase ) )
            {
                return false;
            }

            // For target "D:\Games\X" and root "D:\", the remainder after trimming leading
            // separators is "Games\X"; a target equal to the root gives "".
            string relativeWatchTargetPath = watchTargetDirectoryPath[watchRootPath.Length..]
                .TrimStart( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar );
            watchArguments = new TrackedGameWatchArguments(
                watchRootPath,
                relativeWatchTargetPath,
                contentFilter,
                monitorContentChanges );
            return true;
        }

        private static bool TryGetFullGamePath( string gamePath, out string fullGamePath )
        {
            fullGamePath = string.Empty;

            if( string.IsNullOrWhiteSpace( gamePath ) )
            {
                return false;
            }

            try
            {
                // Resolves a relative path against the current directory; if that throws, the raw
                // string is kept and checked below.
                fullGamePath = Path.GetFullPath( gamePath );
            }
            catch
            {
                fullGamePath = gamePath;
            }

            return !string.IsNullOrWhiteSpace( fullGamePath );
        }

        private static bool TryGetWatchRootPath( string fullGamePath, out string watchRootPath )
        {
            // A path without a root, such as an unresolved relative one, gives an empty root and
            // so false.
            watchRootPath = Path.GetPathRoot( fullGamePath ) ?? string.Empty;
            return !string.IsNullOrWhiteSpace( watchRootPath );
        }

        /// <summary>
        /// Called under m_DetectionLoopLock during OnStart; returning false aborts the start.
        /// </summary>
        protected virtual bool OnBeforeStartDetectionLoop()
        {
            return true;
        }

        /// <summary>
        /// Called after OnStop has waited for the loop, or when Task.Run throws in OnStart.
        /// </summary>
        protected virtual void OnAfterStopDetectionLoop()
        {
        }

        private void RunDetectionLoopCore( CancellationToken ct )
        {
            try
            {
                RunDetectionLoop( ct );
            }
            finally
            {
                // Queued rescan callbacks still run when the loop returns or throws.
                CompletePendingManualRescanRequests();
            }
        }

        /// <summary>
        /// WatchTargetPath is relative to WatchRootPath, as produced by
        /// TryBuildTrackedGameWatchArgumentsCore.
        /// </summary>
        protected internal readonly record struct TrackedGameWatchArguments(
            string WatchRootPath,
            string WatchTargetPath,
            string ContentFilter,
            bool MonitorContentChanges );

        /// <summary>
        /// Matches both static builders, so a group can be given either the directory or the file
        /// policy.
        /// </summary>
        protected internal delegate bool TryBuildTrackedGameWatchArguments(
            string gamePath,
            out TrackedGameWatchArguments watchArguments );

        /// <summary>
        /// Tracked game path の変更を監視し、即時再スキャンの起床信号を集約する。
        /// </summary>
        protected sealed class TrackedGamePathWatcherGroup : IDisposable
        {
            private readonly TryBuildTrackedGameWatchArguments m_TryBuildTrackedGameWatchArguments;
            /// <summary>
            /// Shared by every watcher in the group: any change sets it, and bursts of changes
            /// collapse into one wakeup.
            /// </summary>
            private readonly AutoResetEvent m_Event = new( false );
            private readonly Dictionary<string, TrackedGamePathWatcher> m_Watchers =
                new( StringComparer.OrdinalIgnoreCase );

            /// <summary>
            /// Counts every path entry, including watchers whose monitor could not be built or
            /// started.
            /// </summary>
            public int Count => m_Watchers.Count;

            public TrackedGamePathWatcherGroup( TryBuildTrackedGameWatchArguments tryBuildTrackedGameWatchArguments )
            {
                m_TryBuildTrackedGameWatchArguments = tryBuildTrackedGameWatchArguments;
            }

            public void SyncWatchPaths( IReadOnlyCollection<string> watchPaths )
            {
                // Blank paths are dropped, and comparison ignores case, matching the dictionary
                // keys.
                HashSet<string> nextPathSet = new( watchPaths.Where( path => !string.IsNullOrWhiteSpace( path ) ), StringComparer.OrdinalIgnoreCase );

                // ToArray copies the retired keys first, because the dictionary is modified inside
                // the loop.
                foreach( string retiredPath in m_Watchers.Keys.Except( nextPathSet, StringComparer.OrdinalIgnoreCase ).ToArray() )
                {
                    m_Watchers[retiredPath].Dispose();
                    m_Watchers.Remove( retiredPath );
                }

                foreach( string watchPath in nextPathSet )
                {
                    // Existing watchers are kept as they are, so an unchanged path keeps its
                    // running monitor.
                    if( m_Watchers.ContainsKey( watchPath ) )
                    {
                        continue;
                    }

                    m_Watchers[watchPath] = new TrackedGamePathWatcher( watchPath, m_TryBuildTrackedGameWatchArguments, () => m_Event.Set() );
                }
            }

            public IReadOnlyList<WaitHandle> GetWaitHandles()
            {
                // Empty when nothing is tracked, so the caller's wait list gains no handle that
                // can never fire.
                return m_Watchers.Count == 0
                    ? []
                    : [ m_Event ];
            }

            public void Dispose()
            {
                // Watchers are disposed before the shared event they signal.
                foreach( TrackedGamePathWatcher watcher in m_Watchers.Values )
                {
                    watcher.Dispose();
                }

                m_Watchers.Clear();
                m_Event.Dispose();
            }
        }

        /// <summary>
        /// One per tracked path; when building the arguments or starting the monitor fails, it
        /// holds no monitor and Dispose does nothing.
        /// </summary>
        private sealed class TrackedGamePathWatcher : IDisposable
        {
            private readonly Action m_OnChanged;
            private readonly FileSystemMonitor? m_pMonitor;

            public TrackedGamePathWatcher(
                string gamePath,
                TryBuildTrackedGameWatchArguments tryBuildTrackedGameWatchArguments,
                Action onChanged )
            {
                m_OnChanged = onChanged;

                if( !tryBuildTrackedGameWatchArguments( gamePath, out TrackedGameWatchArguments watchArguments ) )
                {
                    return;
                }

                // 監視対象の監視は FileSystemMonitor に委譲し、ここではイベント受信と再スキャン要求通知に集中する。
                FileSystemMonitor monitor = new(
                    watchArguments.WatchRootPath,
                    watchArguments.WatchTargetPath,
                    watchArguments.ContentFilter,
                    _ => m_OnChanged(),
                    monitorContentChanges: watchArguments.MonitorContentChanges );

                // A monitor that fails to start is disposed at once and not kept.
                if( !monitor.Start() )
                {
                    monitor.Dispose();
                    return;
                }

                m_pMonitor = monitor;
            }

            public void Dispose()
            {
                m_pMonitor?.Dispose();
            }
        }
    }
}
