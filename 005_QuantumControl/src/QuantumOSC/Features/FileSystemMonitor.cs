/*
 * Watches one target directory under a root path and passes its lifecycle and content changes to a
 * caller-supplied handler through a message processor. FileSystemMonitor owns a MessageProcessor
 * and a MessageOwner. Each raw watcher event is wrapped as a MonitorEvent and queued with
 * AsyncExecute, and it reaches the handler only while the processor is started. Underneath,
 * FileSystemWatcherWrapper holds one RootWatcher, which uses two process-wide, reference-counted
 * FileSystemWatchers. One sits on the root and catches creation, deletion and renames of the
 * target or its ancestors. The other sits on the target's first path segment and catches changes
 * inside the target. Events flow only after Start succeeds, and once Dispose runs, or Start fails,
 * the monitor cannot be started again.
 */
using QECommon;

namespace QuantumOSC.Features
{
    internal sealed class FileSystemMonitor : IDisposable
    {
        /// <summary>
        /// Target* kinds come from the root watcher. Created and Deleted apply only to the exact
        /// target path, while Renamed also covers any ancestor of the target. Content* kinds come
        /// from the content watcher. ContentChanged is also used for the synthetic event, with
        /// empty paths, that RootWatcher.Start sends each time it subscribes.
        /// </summary>
        internal enum MonitorEventKind
        {
            TargetDirectoryCreated,
            TargetDirectoryDeleted,
            TargetDirectoryRenamed,
            ContentChanged,
            ContentRenamed
        }

        /// <summary>
        /// Immutable record handed to the handler. OldFullPath is empty except for the two rename
        /// kinds, and FullPath is empty on the synthetic start event. ChangeType is copied from the
        /// watcher event, or is Created for the synthetic event.
        /// </summary>
        internal readonly struct MonitorEvent
        {
            public MonitorEvent(MonitorEventKind kind, string fullPath, string oldFullPath, WatcherChangeTypes changeType)
            {
                Kind = kind;
                FullPath = fullPath;
                OldFullPath = oldFullPath;
                ChangeType = changeType;
            }

            public MonitorEventKind Kind { get; }
            public string FullPath { get; }
            public string OldFullPath { get; }
            public WatcherChangeTypes ChangeType { get; }
        }
        //////////////////////////////////////////////
        // Public

        public FileSystemMonitor(
            string                  rootPath,
            string                  targetDirectoryName,
            string                  contentFilter,
            Action<MonitorEvent>    handleFileChangedEvent,
            bool                    monitorContentChanges = true)
        {
            m_HandleFileChangedEvent = handleFileChangedEvent;
            m_MessageOwner           = new MessageOwner(m_MessageProcessor);
            // Creating the wrapper acquires the shared root watcher at once. A root path that
            // FileSystemWatcher rejects, such as a missing directory, therefore throws from this
            // constructor as InvalidOperationException rather than from Start. No events are
            // raised until Start subscribes.
            m_FileSystemWatcherWrapper = new FileSystemWatcherWrapper(
                rootPath,
                targetDirectoryName,
                contentFilter,
                SubmitMonitorEvent,
                monitorContentChanges);
        }

        /// <summary>
        /// A call made while the processor is already started returns true without doing anything.
        /// The order of steps matters: the processor is started and the owner enabled before the
        /// watchers subscribe. RootWatcher.Start submits its synthetic event straight away, and
        /// SubmitMonitorEvent drops anything that arrives while the processor is not started.
        /// </summary>
        public bool Start()
        {
            try
            {
                // This is also true after a failed Start, because Stop marks the monitor disposed.
                if (m_bDisposed)
                {
                    QEDebug.Log.Error("[GameDetection] File system monitor start failed because monitor is disposed.");
                    return false;
                }

                if (m_MessageProcessor.IsStarted())
                {
                    return true;
                }

                if (!m_MessageProcessor.Start())
                {
                    QEDebug.Log.Error("[GameDetection] Failed to start file system monitor message processor.");
                    return false;
                }

                m_MessageOwner.EnableOwner();
                m_FileSystemWatcherWrapper.Start();

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including one from the wrapper after the processor has started,
                // goes through Stop. Stop tears down whatever was created and sets m_bDisposed, so
                // later Start calls return false.
                QEDebug.Log.Error($"[GameDetection] Start file system monitor failed. {ex}");
                Stop();
                return false;
            }
        }
        /// <summary>
        /// A second call returns at once. The teardown itself is done by Stop, which sets the same
        /// flag.
        /// </summary>
        public void Dispose()
        {
            if(m_bDisposed)
            {
                return;
            }

            Stop();
            m_bDisposed = true;
        }
        //////////////////////////////////////////////
        // Private
        private void Stop()
        {
            // Dispose and a failed Start share this guard, so the teardown runs only once. The
            // wrapper is disposed first, which detaches every watcher handler and releases the
            // shared references. The processor is stopped after that, and only if it was started.
            if(m_bDisposed)
            {
                return;
            }

            m_bDisposed = true;
            m_FileSystemWatcherWrapper.Dispose();
            if (m_MessageProcessor.IsStarted())
            {
                m_MessageProcessor.Stop(false);
            }
        }

        /// <summary>
        /// Called from RootWatcher on FileSystemWatcher callback threads, usually while RootWatcher
        /// holds its m_ResourceLock, and once from RootWatcher.Start. Events that arrive before the
        /// processor starts or after it stops are dropped. Otherwise the handler call is wrapped in
        /// a lambda and passed to the message owner, so the handler is not called directly inside
        /// the watcher callback.
        /// </summary>
        private void SubmitMonitorEvent(MonitorEvent monitorEvent)
        {
            if (!m_MessageProcessor.IsStarted())
            {
                return;
            }

            m_MessageOwner.AsyncExecute(
                () => ProcessMonitorEvent(monitorEvent),
                null);
        }

        private void ProcessMonitorEvent(MonitorEvent monitorEvent)
        {
            m_HandleFileChangedEvent(monitorEvent);
        }

        //////////////////////////////////////////////
        // Private helper
        private sealed class FileSystemWatcherWrapper : IDisposable
        {
            /// <summary>
            /// Process-wide registries shared by every monitor in the process. They are keyed by
            /// normalized full path with the platform path comparer, so two monitors on the same
            /// root, or on the same first target segment, reuse one FileSystemWatcher. Each
            /// dictionary has its own lock, and each entry is removed when its reference count
            /// reaches zero.
            /// </summary>
            private static readonly object s_SharedRootWatcherLock = new();
            private static readonly object s_SharedContentWatcherLock = new();
            private static readonly Dictionary<string, SharedRootWatcher> s_SharedRootWatchers =
                new(GetPathComparer());
            private static readonly Dictionary<string, SharedContentWatcher> s_SharedContentWatchers =
                new(GetPathComparer());

            /// <summary>
            /// Per-monitor logic on top of the two shared watchers. It holds one reference to the
            /// shared root watcher for its whole life. It also holds one reference to the shared
            /// content watcher while content monitoring is on and the watch directory exists. All
            /// state changes and event filtering run under m_ResourceLock, and matching events
            /// leave as MonitorEvents through the submit callback.
            /// </summary>
            private sealed class RootWatcher
            {
                private readonly SharedRootWatcher m_SharedRootWatcher;
                private readonly string m_ContentFilter;
                /// <summary>
                /// m_ContentWatcherPath is the normalized full path that the content watcher
                /// observes: the root plus the first segment of the target.
                /// m_ContentWatcherTargetPath is the rest of the target, relative to that
                /// directory. Both come from BuildContentWatcherPath.
                /// </summary>
                private readonly string m_ContentWatcherPath;
                private readonly string m_ContentWatcherTargetPath;
                private readonly Action<MonitorEvent> m_SubmitTargetDirChangedEvent;
                private readonly string m_RootPath;
                private readonly string m_TargetDirectoryName;
                private readonly bool m_bMonitorContentChanges;
                /// <summary>
                /// True when the target's last segment equals the content filter, meaning the
                /// target is itself the file being looked for. In that case Changed events on the
                /// target path are reported.
                /// </summary>
                private readonly bool m_bTreatTargetAsFile;
                private SharedContentWatcher? m_pSharedContentWatcher;
                private readonly object m_ResourceLock = new();
                /// <summary>
                /// m_bContentSubscribed and m_pSharedContentWatcher are set and cleared together.
                /// m_bSubscribed tracks only the root subscription.
                /// </summary>
                private bool m_bContentSubscribed;
                private bool m_bDisposed;
                private bool m_bSubscribed;

                public RootWatcher(
                    string                  rootPath,
                    string                  targetDirectoryName,
                    string                  contentFilter,
                    Action<MonitorEvent>    submitTargetDirChangedEvent,
                    bool                    monitorContentChanges)
                {
                    m_SubmitTargetDirChangedEvent       = submitTargetDirChangedEvent;
                    m_RootPath                          = rootPath;
                    // Normalized first, so every later comparison works on trimmed relative paths
                    // with the platform separator. On Windows, ' /Games/Data/ ' becomes
                    // 'Games\Data'.
                    m_TargetDirectoryName               = NormalizeRelativePath(targetDirectoryName);
                    m_ContentFilter                     = contentFilter;
                    m_bMonitorContentChanges            = monitorContentChanges;
                    m_bTreatTargetAsFile                = ShouldTreatTargetAsFile(m_TargetDirectoryName, contentFilter);
                    m_ContentWatcherPath                = BuildContentWatcherPath(
                        m_RootPath,
                        m_TargetDirectoryName,
                        out var contentWatcherTargetPath);
                    m_ContentWatcherTargetPath = contentWatcherTargetPath;

                    try
                    {
                        // Adds a reference to the existing watcher for this root, or creates one.
                        // The FileSystemWatcher constructor throws for a directory that does not
                        // exist, and that error surfaces here wrapped in
                        // InvalidOperationException.
                        m_SharedRootWatcher = AcquireSharedRootWatcher(m_RootPath);
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException($"Failed to create FileSystemWatcher for path: {rootPath}. {ex}");
                    }
                }

                /// <summary>
                /// Does nothing when disposed or already subscribed, so repeated calls neither add
                /// handlers twice nor repeat the synthetic event.
                /// </summary>
                public void Start()
                {
                    lock (m_ResourceLock)
                    {
                        if (m_bDisposed || m_bSubscribed)
                        {
                            return;
                        }

                        m_SharedRootWatcher.Subscribe(
                            OnRootChanged,
                            OnRootRenamed);
                        m_bSubscribed = true;
                        // The content directory may not exist yet. This is retried on every later
                        // Created or rename that reaches the target.
                        TryStartContentWatcher();
                    }

                    // Sent outside the lock after each fresh subscription, so the handler gets one
                    // ContentChanged with empty paths at start, before any real file system
                    // change.
                    m_SubmitTargetDirChangedEvent(new MonitorEvent(
                        MonitorEventKind.ContentChanged,
                        string.Empty,
                        string.Empty,
                        WatcherChangeTypes.Created));
                }

                /// <summary>
                /// The content watcher is stopped first, whatever the value of m_bSubscribed. The
                /// root handlers are detached only if they were attached.
                /// </summary>
                public void Stop()
                {
                    lock (m_ResourceLock)
                    {
                        StopContentWatcher();
                        if (!m_bSubscribed)
                        {
                            return;
                        }

                        m_SharedRootWatcher.Unsubscribe(
                            OnRootChanged,
                            OnRootRenamed);
                        m_bSubscribed = false;
                    }
                }

                /// <summary>
                /// Monitor locks are reentrant, so calling Stop while this method already holds
                /// m_ResourceLock does not deadlock. The root reference is released once, after the
                /// handlers are detached. The shared watcher is disposed when this was its last
                /// reference.
                /// </summary>
                public void Dispose()
                {
                    lock (m_ResourceLock)
                    {
                        if (m_bDisposed)
                        {
                            return;
                        }

                        Stop();

                        ReleaseSharedRootWatcher(m_RootPath, m_SharedRootWatcher);
                        m_bDisposed = true;
                    }
                }

                /// <summary>
                /// Always called with m_ResourceLock held. It does nothing when content monitoring
                /// is off, when already subscribed, or when the watch directory is missing.
                /// Creating a FileSystemWatcher on a missing directory would throw.
                /// </summary>
                private void TryStartContentWatcher()
                {
                    if (!m_bMonitorContentChanges ||
                        m_bContentSubscribed ||
                        string.IsNullOrWhiteSpace(m_ContentWatcherPath) ||
                        !Directory.Exists(m_ContentWatcherPath))
                    {
                        return;
                    }

                    SharedContentWatcher? pSharedContentWatcher = null;
                    try
                    {
                        // This may create a new shared watcher. If Subscribe then throws, the
                        // catch releases the reference just taken, so the shared count stays
                        // balanced for the next attempt.
                        pSharedContentWatcher = AcquireSharedContentWatcher(m_ContentWatcherPath);

                        pSharedContentWatcher.Subscribe(
                            OnContentChanged,
                            OnContentRenamed);
                        m_pSharedContentWatcher = pSharedContentWatcher;
                        m_bContentSubscribed = true;
                    }
                    catch (Exception ex)
                    {
                        if (pSharedContentWatcher is not null)
                        {
                            ReleaseSharedContentWatcher(m_ContentWatcherPath, pSharedContentWatcher);
                        }
                        // The failure is logged, not thrown. A later Start, a creation of the
                        // target, or a rename reaching it calls this method again.
                        QEDebug.Log.Error($"[GameDetection] Failed to start content watcher for path, wait for next try: {m_ContentWatcherPath}. {ex}");
                    }
                }

                /// <summary>
                /// Called with m_ResourceLock held. The fields are cleared, then the handlers are
                /// detached, and the reference is released last. The shared watcher can therefore
                /// only be disposed after this subscriber's handlers are gone.
                /// </summary>
                private void StopContentWatcher()
                {
                    if (!m_bContentSubscribed || m_pSharedContentWatcher is null)
                    {
                        return;
                    }

                    SharedContentWatcher pSharedContentWatcher = m_pSharedContentWatcher;
                    m_pSharedContentWatcher = null;
                    m_bContentSubscribed = false;

                    pSharedContentWatcher.Unsubscribe(
                        OnContentChanged,
                        OnContentRenamed);

                    ReleaseSharedContentWatcher(m_ContentWatcherPath, pSharedContentWatcher);
                }

                /// <summary>
                /// Receives Created and Deleted for any item anywhere under the root, because the
                /// root watcher includes subdirectories.
                /// </summary>
                private void OnRootChanged(object sender, FileSystemEventArgs args)
                {
                    lock (m_ResourceLock)
                    {
                        // Checked before the target filter. With root C:\R and target 'A\B', the
                        // content watcher observes C:\R\A. Deleting C:\R\A drops the content
                        // subscription because its directory is gone, yet emits no event here,
                        // since C:\R\A is not the target.
                        if (!m_bDisposed &&
                            args.ChangeType == WatcherChangeTypes.Deleted &&
                            string.Equals(NormalizeFullPath(args.FullPath), m_ContentWatcherPath, GetPathComparison()))
                        {
                            StopContentWatcher();
                        }

                        // Only events whose full path equals the root combined with the target get
                        // past this check. Creating or deleting an ancestor of a nested target
                        // emits nothing in this method.
                        if (m_bDisposed ||
                            string.IsNullOrWhiteSpace(args.FullPath) ||
                            !IsTargetPath(args.FullPath))
                        {
                            return;
                        }

                        switch (args.ChangeType)
                        {
                            // Creation is when the watch directory may first exist, so the content
                            // watcher is retried before the event goes out.
                            case WatcherChangeTypes.Created:
                                TryStartContentWatcher();
                                m_SubmitTargetDirChangedEvent(new MonitorEvent(
                                    MonitorEventKind.TargetDirectoryCreated,
                                    args.FullPath,
                                    string.Empty,
                                    args.ChangeType));
                                break;
                            case WatcherChangeTypes.Deleted:
                                m_SubmitTargetDirChangedEvent(new MonitorEvent(
                                    MonitorEventKind.TargetDirectoryDeleted,
                                    args.FullPath,
                                    string.Empty,
                                    args.ChangeType));
                                break;
                        }
                    }
                }

                /// <summary>
                /// Compares the watcher's root-relative Name and OldName, not full paths. Take
                /// target 'Games\Data'. Renaming 'Tmp' to 'Games' matches on the new name, and
                /// renaming 'Games' to 'Old' matches on the old name. A name such as 'Gam' never
                /// matches, because an ancestor must be followed by a separator.
                /// </summary>
                private void OnRootRenamed(object sender, RenamedEventArgs args)
                {
                    lock (m_ResourceLock)
                    {
                        if (m_bDisposed)
                        {
                            return;
                        }

                        bool bAffectsCurrentPath = IsSameOrAncestorTargetPath(args.Name ?? string.Empty, m_TargetDirectoryName);
                        bool bAffectsOldPath = IsSameOrAncestorTargetPath(args.OldName ?? string.Empty, m_TargetDirectoryName);
                        if (!bAffectsCurrentPath && !bAffectsOldPath)
                        {
                            return;
                        }

                        // Only a new name that reaches the target can make the watch directory
                        // appear, so only that case retries the content watcher.
                        if (bAffectsCurrentPath)
                        {
                            TryStartContentWatcher();
                        }
                        m_SubmitTargetDirChangedEvent(new MonitorEvent(
                            MonitorEventKind.TargetDirectoryRenamed,
                            args.FullPath,
                            args.OldFullPath,
                            args.ChangeType));
                    }
                }

                /// <summary>
                /// Receives Changed, Created and Deleted from the shared content watcher. That
                /// watcher may also serve other monitors on the same directory, so each event is
                /// filtered against this instance's target and filter.
                /// </summary>
                private void OnContentChanged(object sender, FileSystemEventArgs args)
                {
                    lock (m_ResourceLock)
                    {
                        if (m_bDisposed
                            || string.IsNullOrWhiteSpace(args.FullPath)
                            || !ShouldReportContentEvent(args.FullPath, args.ChangeType))
                        {
                            return;
                        }

                        QEDebug.Log.Info($"[GameDetection] Content watcher reports changed event. {args.ChangeType}. {args.FullPath}");
                        m_SubmitTargetDirChangedEvent(new MonitorEvent(
                            MonitorEventKind.ContentChanged,
                            args.FullPath,
                            string.Empty,
                            args.ChangeType));
                    }
                }

                /// <summary>
                /// Both paths must be present. Whether the rename concerns this target is decided
                /// in ShouldReportContentRenameEvent.
                /// </summary>
                private void OnContentRenamed(object sender, RenamedEventArgs args)
                {
                    lock (m_ResourceLock)
                    {
                        if (m_bDisposed
                            || string.IsNullOrWhiteSpace(args.FullPath)
                            || string.IsNullOrWhiteSpace(args.OldFullPath)
                            || !ShouldReportContentRenameEvent(args.FullPath, args.OldFullPath))
                        {
                            return;
                        }

                        QEDebug.Log.Info($"[GameDetection] Content watcher reports renamed event. {args.OldFullPath} -> {args.FullPath}");
                        m_SubmitTargetDirChangedEvent(new MonitorEvent(
                            MonitorEventKind.ContentRenamed,
                            args.FullPath,
                            args.OldFullPath,
                            args.ChangeType));
                    }
                }

                /// <summary>
                /// Worked example: root C:\R, target 'Games/Data', filter '*.sav', so the watch
                /// directory is C:\R\Games and the remainder is 'Data'. C:\R\Games\Data\a.sav
                /// becomes 'Data\a.sav', a descendant, and is reported. C:\R\Games\Other\a.sav is
                /// not under 'Data', and C:\R\Games\Data\a.txt fails the filter.
                /// </summary>
                private bool ShouldReportContentEvent(string fullPath, WatcherChangeTypes changeType)
                {
                    string relativeObservedPath = GetRelativeObservedPath(fullPath);
                    if (string.IsNullOrWhiteSpace(relativeObservedPath) || !MatchesContentFilter(fullPath))
                    {
                        return false;
                    }

                    // An event on the target itself is reported only when the target is the wanted
                    // file and its contents changed. Creation or deletion of the target is
                    // reported by the root watcher as a TargetDirectory event instead.
                    if (IsTargetContentPath(relativeObservedPath))
                    {
                        return m_bTreatTargetAsFile && changeType == WatcherChangeTypes.Changed;
                    }

                    // When the target name is empty the remainder is empty too, and this returns
                    // false, so no content events are reported.
                    return IsSameOrDescendantTargetPath(relativeObservedPath, m_ContentWatcherTargetPath);
                }

                /// <summary>
                /// A rename of the exact target is dropped here, because OnRootRenamed watches the
                /// same tree and reports it as TargetDirectoryRenamed. Any other rename is reported
                /// when either side is under the target and that side's file name passes the
                /// filter. It is also reported when either side is an ancestor of the target, with
                /// no filter check, since such a rename moves the whole target.
                /// </summary>
                private bool ShouldReportContentRenameEvent(string fullPath, string oldFullPath)
                {
                    bool IsAncestorRenameOfTarget(string observedPath)
                    {
                        return IsSameOrAncestorTargetPath(observedPath, m_ContentWatcherTargetPath);
                    }

                    string relativePath = GetRelativeObservedPath(fullPath);
                    string relativeOldPath = GetRelativeObservedPath(oldFullPath);
                    if (IsTargetContentPath(relativePath) || IsTargetContentPath(relativeOldPath))
                    {
                        return false;
                    }

                    bool bAffectsObservedPath = IsSameOrDescendantTargetPath(relativePath, m_ContentWatcherTargetPath) &&
                        MatchesContentFilter(fullPath);
                    bool bAffectsOldObservedPath = IsSameOrDescendantTargetPath(relativeOldPath, m_ContentWatcherTargetPath) &&
                        MatchesContentFilter(oldFullPath);
                    bool bAffectsAncestorOfObservedPath =
                        IsAncestorRenameOfTarget(relativePath) ||
                        IsAncestorRenameOfTarget(relativeOldPath);
                    return bAffectsObservedPath || bAffectsOldObservedPath || bAffectsAncestorOfObservedPath;
                }

                /// <summary>
                /// Exact match against the remainder of the target. Returns false when either value
                /// is empty, so an empty remainder never matches.
                /// </summary>
                private bool IsTargetContentPath(string relativeObservedPath)
                {
                    if (string.IsNullOrWhiteSpace(relativeObservedPath) ||
                        string.IsNullOrWhiteSpace(m_ContentWatcherTargetPath))
                    {
                        return false;
                    }

                    return string.Equals(relativeObservedPath, m_ContentWatcherTargetPath, GetPathComparison());
                }

                /// <summary>
                /// Both sides go through NormalizeFullPath, so trailing separators and relative
                /// segments do not break the comparison.
                /// </summary>
                private bool IsTargetPath(string fullPath)
                {
                    return string.Equals(
                        NormalizeFullPath(fullPath),
                        NormalizeFullPath(GetTargetFullPath()),
                        GetPathComparison());
                }

                private string GetTargetFullPath()
                {
                    return Path.Combine(m_RootPath, m_TargetDirectoryName);
                }

                /// <summary>
                /// Returns the path relative to the content watcher's directory, or empty when the
                /// path lies outside it. The prefix gets a trailing separator so that C:\R\Games2\x
                /// is not mistaken for a child of C:\R\Games.
                /// </summary>
                private string GetRelativeObservedPath(string fullPath)
                {
                    if (string.IsNullOrWhiteSpace(fullPath) || string.IsNullOrWhiteSpace(m_ContentWatcherPath))
                    {
                        return string.Empty;
                    }

                    string observedRootPath = NormalizeFullPath(m_ContentWatcherPath);
                    string candidatePath = NormalizeFullPath(fullPath);
                    if (string.IsNullOrWhiteSpace(observedRootPath) || string.IsNullOrWhiteSpace(candidatePath))
                    {
                        return string.Empty;
                    }

                    string observedRootPrefix = observedRootPath.TrimEnd(
                        Path.DirectorySeparatorChar,
                        Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (!string.Equals(candidatePath, observedRootPath, GetPathComparison()) &&
                        !candidatePath.StartsWith(observedRootPrefix, GetPathComparison()))
                    {
                        return string.Empty;
                    }

                    string relativePath = Path.GetRelativePath(observedRootPath, candidatePath);
                    return NormalizeRelativePath(relativePath);
                }

                /// <summary>
                /// Only the last path segment is matched, so a directory event passes only if the
                /// directory's own name fits the filter. An empty filter or '*' accepts everything.
                /// Otherwise the '*' and '?' wildcard expression is applied, ignoring case on
                /// Windows.
                /// </summary>
                private bool MatchesContentFilter(string fullPath)
                {
                    if (string.IsNullOrWhiteSpace(m_ContentFilter) ||
                        string.Equals(m_ContentFilter, "*", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    return System.IO.Enumeration.FileSystemName.MatchesSimpleExpression(
                        m_ContentFilter,
                        Path.GetFileName(fullPath),
                        ignoreCase: OperatingSystem.IsWindows());
                }
            }

            /// <summary>
            /// One FileSystemWatcher on a root, shared by every RootWatcher with the same
            /// normalized root. m_ReferenceCount counts holders, starts at 1 for the creator, and
            /// decides when to dispose. m_SubscriptionCount counts attached handler pairs: the
            /// first pair turns EnableRaisingEvents on, and it goes off when the count falls to
            /// zero.
            /// </summary>
            private sealed class SharedRootWatcher : IDisposable
            {
                private readonly FileSystemWatcher m_Watcher;
                private readonly object m_Lock = new();
                private int m_ReferenceCount = 1;
                private int m_SubscriptionCount;
                private bool m_bDisposed;

                public SharedRootWatcher(string rootPath)
                {
                    // Only names are watched, across all subdirectories. That covers creation,
                    // deletion and renames of the target and its ancestors.
                    m_Watcher = CreateWatcher(
                        rootPath,
                        "*",
                        true,
                        NotifyFilters.DirectoryName | NotifyFilters.FileName);
                    // Errors, such as an internal buffer overflow, are only logged. The watcher is
                    // not recreated.
                    m_Watcher.Error += (_, args) =>
                    {
                        QEDebug.Log.Warning($"[GameDetection] Root watcher error. Path={rootPath}. {args.GetException()}");
                    };
                }

                public void AddReference()
                {
                    lock (m_Lock)
                    {
                        ThrowIfDisposed();
                        ++m_ReferenceCount;
                    }
                }

                /// <summary>
                /// Throws ObjectDisposedException after disposal. Each call must be paired with an
                /// Unsubscribe that passes the same delegates.
                /// </summary>
                public void Subscribe(FileSystemEventHandler onRootChanged, RenamedEventHandler onRootRenamed)
                {
                    lock (m_Lock)
                    {
                        ThrowIfDisposed();
                        m_Watcher.Created += onRootChanged;
                        m_Watcher.Deleted += onRootChanged;
                        m_Watcher.Renamed += onRootRenamed;
                        ++m_SubscriptionCount;
                        if (m_SubscriptionCount == 1)
                        {
                            m_Watcher.EnableRaisingEvents = true;
                        }
                    }
                }

                /// <summary>
                /// Ignored after disposal. The count is clamped at zero, so an extra call cannot
                /// leave it negative.
                /// </summary>
                public void Unsubscribe(FileSystemEventHandler onRootChanged, RenamedEventHandler onRootRenamed)
                {
                    lock (m_Lock)
                    {
                        if (m_bDisposed)
                        {
                            return;
                        }

                        m_Watcher.Created -= onRootChanged;
                        m_Watcher.Deleted -= onRootChanged;
                        m_Watcher.Renamed -= onRootRenamed;
                        --m_SubscriptionCount;
                        if (m_SubscriptionCount <= 0)
                        {
                            m_SubscriptionCount = 0;
                            m_Watcher.EnableRaisingEvents = false;
                        }
                    }
                }

                /// <summary>
                /// Returns true only for the call that takes the count to zero, and the caller then
                /// removes and disposes the watcher. With two monitors on one root the count is 2:
                /// the first release returns false and the second returns true.
                /// </summary>
                public bool ReleaseReference()
                {
                    lock (m_Lock)
                    {
                        if (m_bDisposed)
                        {
                            return false;
                        }

                        --m_ReferenceCount;
                        return m_ReferenceCount == 0;
                    }
                }

                /// <summary>
                /// Events are switched off before the OS watcher is disposed. After this,
                /// AddReference and Subscribe throw, while Unsubscribe and ReleaseReference return
                /// without effect.
                /// </summary>
                public void Dispose()
                {
                    lock (m_Lock)
                    {
                        if (m_bDisposed)
                        {
                            return;
                        }

                        m_bDisposed = true;
                        m_Watcher.EnableRaisingEvents = false;
                        m_Watcher.Dispose();
                    }
                }

                private void ThrowIfDisposed()
                {
                    ObjectDisposedException.ThrowIf(m_bDisposed, this);
                }
            }

            /// <summary>
            /// Uses the same reference and subscription counting as SharedRootWatcher, but on the
            /// directory that contains the target. Its wider NotifyFilter makes writes, size
            /// changes and creation-time changes raise Changed, on top of create, delete and
            /// rename.
            /// </summary>
            private sealed class SharedContentWatcher : IDisposable
            {
                /// <summary>
                /// A 64 KB buffer, above the FileSystemWatcher default, so bursts of changes in a
                /// busy directory are less likely to overflow it.
                /// </summary>
                private const int MAX_INTERNAL_BUFFER_SIZE = 65536;
                private const NotifyFilters CONTENT_NOTIFY_FILTERS =
                    NotifyFilters.DirectoryName | NotifyFilters.FileName | NotifyFilters.LastWrite |
                    NotifyFilters.Size | NotifyFilters.CreationTime;

                private readonly FileSystemWatcher m_Watcher;
                private readonly object m_Lock = new();
                private int m_ReferenceCount = 1;
                private int m_SubscriptionCount;
                private bool m_bDisposed;

                public SharedContentWatcher(string watchPath)
                {
                    m_Watcher = CreateWatcher(
                        watchPath,
                        "*",
                        true,
                        CONTENT_NOTIFY_FILTERS);
                    m_Watcher.InternalBufferSize = MAX_INTERNAL_BUFFER_SIZE;
                    m_Watcher.Error += (_, args) =>
                    {
                        QEDebug.Log.Warning($"[GameDetection] Content watcher error. Path={watchPath}. {args.GetException()}");
                    };
                }

                public void AddReference()
                {
                    lock (m_Lock)
                    {
                        ThrowIfDisposed();
                        ++m_ReferenceCount;
                    }
                }

                public void Subscribe(FileSystemEventHandler onContentChanged, RenamedEventHandler onContentRenamed)
                {
                    lock (m_Lock)
                    {
                        ThrowIfDisposed();
                        m_Watcher.Changed += onContentChanged;
                        m_Watcher.Created += onContentChanged;
                        m_Watcher.Deleted += onContentChanged;
                        m_Watcher.Renamed += onContentRenamed;
                        ++m_SubscriptionCount;
                        if (m_SubscriptionCount == 1)
                        {
                            m_Watcher.EnableRaisingEvents = true;
                        }
                    }
                }

                public void Unsubscribe(FileSystemEventHandler onContentChanged, RenamedEventHandler onContentRenamed)
                {
                    lock (m_Lock)
                    {
                        if (m_bDisposed)
                        {
                            return;
                        }

                        m_Watcher.Changed -= onContentChanged;
                        m_Watcher.Created -= onContentChanged;
                        m_Watcher.Deleted -= onContentChanged;
                        m_Watcher.Renamed -= onContentRenamed;
                        --m_SubscriptionCount;
                        if (m_SubscriptionCount <= 0)
                        {
                            m_SubscriptionCount = 0;
                            m_Watcher.EnableRaisingEvents = false;
                        }
                    }
                }

                public bool ReleaseReference()
                {
                    lock (m_Lock)
                    {
                        if (m_bDisposed)
                        {
                            return false;
                        }

                        --m_ReferenceCount;
                        return m_ReferenceCount == 0;
                    }
                }

                public void Dispose()
                {
                    lock (m_Lock)
                    {
                        if (m_bDisposed)
                        {
                            return;
                        }

                        m_bDisposed = true;
                        m_Watcher.EnableRaisingEvents = false;
                        m_Watcher.Dispose();
                    }
                }

                private void ThrowIfDisposed()
                {
                    ObjectDisposedException.ThrowIf(m_bDisposed, this);
                }
            }
            /// <summary>
            /// Null after Dispose, so later Start and Stop calls do nothing through the
            /// null-conditional calls.
            /// </summary>
            private RootWatcher? m_pRootWatcher;
            private bool m_bDisposed;
            //////////////////////////////////////////
            // Public

            public FileSystemWatcherWrapper(
                string                              rootPath,
                string                              targetDirectoryName,
                string                              contentFilter,
                Action<MonitorEvent>                submitTargetDirChangedEvent,
                bool                                monitorContentChanges)
            {
                 // Constructing the RootWatcher already takes a shared root reference. Events stay
                 // off until Start subscribes.
                 m_pRootWatcher = new RootWatcher(
                    rootPath,
                    targetDirectoryName,
                    contentFilter,
                    submitTargetDirChangedEvent,
                    monitorContentChanges);
            }

            public void Start()
            {
                if(m_bDisposed)
                {
                    return;
                }

                m_pRootWatcher?.Start();
            }

            public void Stop()
            {
                m_pRootWatcher?.Stop();
            }

            /// <summary>
            /// Disposes the RootWatcher only once, which detaches its handlers and releases both
            /// shared references.
            /// </summary>
            public void Dispose()
            {
                if (m_bDisposed)
                {
                    return;
                }

                m_pRootWatcher?.Dispose();
                m_pRootWatcher = null;
                m_bDisposed = true;
            }

            //////////////////////////////////////////
            // Private

            private static SharedRootWatcher AcquireSharedRootWatcher(string rootPath)
            {
                // Normalizing the key makes 'C:\R\' and 'C:\R' share one entry, and on Windows
                // 'c:\r' as well. The watcher is created inside the lock, so two concurrent
                // callers cannot both create one for the same path.
                string normalizedPath = NormalizeFullPath(rootPath);
                lock (s_SharedRootWatcherLock)
                {
                    if (s_SharedRootWatchers.TryGetValue(normalizedPath, out SharedRootWatcher? existingWatcher))
                    {
                        existingWatcher.AddReference();
                        return existingWatcher;
                    }

                    QEDebug.Log.Info("[GameDetection] path watcher:" + normalizedPath);
                    SharedRootWatcher createdWatcher = new(normalizedPath);
                    s_SharedRootWatchers[normalizedPath] = createdWatcher;
                    return createdWatcher;
                }
            }

            /// <summary>
            /// The decrement and, at zero, the removal happen under the same lock, so a concurrent
            /// Acquire can never return a watcher that is about to be disposed. The Dispose call
            /// itself runs outside the lock.
            /// </summary>
            private static void ReleaseSharedRootWatcher(string rootPath, SharedRootWatcher sharedWatcher)
            {
                string normalizedPath = NormalizeFullPath(rootPath);
                bool bShouldDispose;
                lock (s_SharedRootWatcherLock)
                {
                    bShouldDispose = sharedWatcher.ReleaseReference();
                    if (bShouldDispose)
                    {
                        s_SharedRootWatchers.Remove(normalizedPath);
                    }
                }

                if (bShouldDispose)
                {
                    sharedWatcher.Dispose();
                }
            }

            /// <summary>
            /// Same lookup-or-create logic as AcquireSharedRootWatcher, but for content watchers
            /// and under their own lock.
            /// </summary>
            private static SharedContentWatcher AcquireSharedContentWatcher(string watchPath)
            {
                string normalizedWatchPath = NormalizeFullPath(watchPath);
                lock (s_SharedContentWatcherLock)
                {
                    if (s_SharedContentWatchers.TryGetValue(normalizedWatchPath, out SharedContentWatcher? existingWatcher))
                    {
                        existingWatcher.AddReference();
                        return existingWatcher;
                    }

                    SharedContentWatcher createdWatcher = new(normalizedWatchPath);
                    s_SharedContentWatchers[normalizedWatchPath] = createdWatcher;
                    return createdWatcher;
                }
            }

            /// <summary>
            /// Same release logic as ReleaseSharedRootWatcher: the entry is removed under the lock
            /// when the count reaches zero, and the watcher is disposed outside the lock.
            /// </summary>
            private static void ReleaseSharedContentWatcher(string watchPath, SharedContentWatcher sharedWatcher)
            {
                string normalizedWatchPath = NormalizeFullPath(watchPath);
                bool bShouldDispose;
                lock (s_SharedContentWatcherLock)
                {
                    bShouldDispose = sharedWatcher.ReleaseReference();
                    if (bShouldDispose)
                    {
                        s_SharedContentWatchers.Remove(normalizedWatchPath);
                    }
                }

                if (bShouldDispose)
                {
                    sharedWatcher.Dispose();
                }
            }

            /// <summary>
            /// Splits the target into a watch directory and a remainder. With root C:\R and target
            /// 'Games/Data/Saves' on Windows, the watch path is C:\R\Games and the remainder is
            /// 'Data\Saves'. A one-segment target 'Games' watches C:\R itself with remainder
            /// 'Games'. An empty target watches C:\R with an empty remainder. Watching the first
            /// segment lets the watcher run while deeper directories are still missing.
            /// </summary>
            private static string BuildContentWatcherPath(
                string                          rootPath,
                string                          targetDirectoryName,
                out string                      contentWatcherTargetPath)
            {
                string normalizedTargetDirectoryName = NormalizeRelativePath(targetDirectoryName);
                if (string.IsNullOrWhiteSpace(normalizedTargetDirectoryName))
                {
                    contentWatcherTargetPath = string.Empty;
                    return NormalizeFullPath(rootPath);
                }

                string[] targetParts = normalizedTargetDirectoryName.Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries);
                if (targetParts.Length <= 1)
                {
                    contentWatcherTargetPath = normalizedTargetDirectoryName;
                    return NormalizeFullPath(rootPath);
                }

                contentWatcherTargetPath = string.Join(Path.DirectorySeparatorChar, targetParts.Skip(1));
                return NormalizeFullPath(Path.Combine(rootPath, targetParts[0]));
            }

            /// <summary>
            /// True when the target's last segment equals the filter as plain text, for example
            /// target 'Games/config.ini' with filter 'config.ini'. Wildcards are not expanded here,
            /// so a filter like '*.ini' never makes the target count as a file.
            /// </summary>
            private static bool ShouldTreatTargetAsFile(string targetPath, string contentFilter)
            {
                if (string.IsNullOrWhiteSpace(targetPath) ||
                    string.IsNullOrWhiteSpace(contentFilter) ||
                    string.Equals(contentFilter, "*", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                string normalizedTargetName = Path.GetFileName(targetPath);
                return !string.IsNullOrWhiteSpace(normalizedTargetName) &&
                    string.Equals(normalizedTargetName, contentFilter, GetPathComparison());
            }

            /// <summary>
            /// True when the candidate is the target or a parent of it. 'Games' against
            /// 'Games\Data' is true, and 'Games\Data\Saves' is false. The appended separator stops
            /// a partial name such as 'Gam' from counting.
            /// </summary>
            private static bool IsSameOrAncestorTargetPath(string candidatePath, string targetPath)
            {
                if (string.IsNullOrWhiteSpace(candidatePath) || string.IsNullOrWhiteSpace(targetPath))
                {
                    return false;
                }

                string normalizedCandidatePath = NormalizeRelativePath(candidatePath);
                string normalizedTargetPath = NormalizeRelativePath(targetPath);
                if (string.IsNullOrWhiteSpace(normalizedCandidatePath) || string.IsNullOrWhiteSpace(normalizedTargetPath))
                {
                    return false;
                }

                if (string.Equals(normalizedCandidatePath, normalizedTargetPath, GetPathComparison()))
                {
                    return true;
                }

                return normalizedTargetPath.StartsWith(
                    normalizedCandidatePath + Path.DirectorySeparatorChar,
                    GetPathComparison());
            }

            /// <summary>
            /// The ancestor test with the roles swapped. 'Data\a.sav' against 'Data' is true, and
            /// 'Data2\a.sav' against 'Data' is false.
            /// </summary>
            private static bool IsSameOrDescendantTargetPath(string candidatePath, string targetPath)
            {
                if (string.IsNullOrWhiteSpace(candidatePath) || string.IsNullOrWhiteSpace(targetPath))
                {
                    return false;
                }

                string normalizedCandidatePath = NormalizeRelativePath(candidatePath);
                string normalizedTargetPath = NormalizeRelativePath(targetPath);
                if (string.IsNullOrWhiteSpace(normalizedCandidatePath) || string.IsNullOrWhiteSpace(normalizedTargetPath))
                {
                    return false;
                }

                if (string.Equals(normalizedCandidatePath, normalizedTargetPath, GetPathComparison()))
                {
                    return true;
                }

                return normalizedCandidatePath.StartsWith(
                    normalizedTargetPath + Path.DirectorySeparatorChar,
                    GetPathComparison());
            }

            /// <summary>
            /// Trims whitespace and any leading or trailing separators, then replaces alternate
            /// separators with the platform separator. Repeated separators inside the path are
            /// kept. On Windows, ' /Games/Data/ ' becomes 'Games\Data', and whitespace-only input
            /// becomes empty.
            /// </summary>
            private static string NormalizeRelativePath(string path)
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    return string.Empty;
                }

                return path.Trim()
                    .Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                    .Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            }

            /// <summary>
            /// Resolves the path to an absolute one and strips trailing separators. A bare root
            /// such as 'C:\' or '/' is returned whole, because trimming it would leave 'C:' or an
            /// empty string. If GetFullPath throws, the raw input is only trimmed.
            /// </summary>
            private static string NormalizeFullPath(string path)
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    return string.Empty;
                }

                try
                {
                    string fullPath = Path.GetFullPath(path);
                    string rootPath = Path.GetPathRoot(fullPath) ?? string.Empty;
                    if (!string.IsNullOrWhiteSpace(rootPath) &&
                        string.Equals(fullPath, rootPath, GetPathComparison()))
                    {
                        return rootPath;
                    }

                    return fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }
                catch
                {
                    return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                }
            }

            /// <summary>
            /// This comparer and GetPathComparison must agree, so dictionary keys and the string
            /// checks treat the same paths as equal. Both ignore case on Windows and compare
            /// exactly elsewhere.
            /// </summary>
            private static StringComparer GetPathComparer()
            {
                return OperatingSystem.IsWindows()
                    ? StringComparer.OrdinalIgnoreCase
                    : StringComparer.Ordinal;
            }

            private static StringComparison GetPathComparison()
            {
                return OperatingSystem.IsWindows()
                    ? StringComparison.OrdinalIgnoreCase
                    : StringComparison.Ordinal;
            }

            /// <summary>
            /// Returns a watcher with events off. The shared wrappers turn events on with their
            /// first Subscribe. The FileSystemWatcher constructor throws if the path is not an
            /// existing directory.
            /// </summary>
            private static FileSystemWatcher CreateWatcher(
                string path,
                string filter,
                bool includeSubdirectories,
                NotifyFilters notifyFilter)
            {
                return new(path, filter)
                {
                    NotifyFilter = notifyFilter,
                    IncludeSubdirectories = includeSubdirectories,
                    EnableRaisingEvents = false
                };
            }
        }

        /// <summary>
        /// Created by this field initializer, which runs before the constructor body, so the
        /// constructor can already bind the MessageOwner to it.
        /// </summary>
        private readonly MessageProcessor m_MessageProcessor = new();
        private readonly MessageOwner m_MessageOwner;
        private readonly Action<MonitorEvent> m_HandleFileChangedEvent;
        private readonly FileSystemWatcherWrapper m_FileSystemWatcherWrapper;
        /// <summary>
        /// Set by Stop, which runs from Dispose or from a failed Start. Once it is true, Start
        /// returns false.
        /// </summary>
        private bool m_bDisposed;
    }
}
