/*
 * Runs the focus manager lifecycle and turns native focus changes into per-source focus status.
 * Start brings up the command core, then the event core, then the native watcher if any source is
 * enabled, and rolls back on failure. The native watcher calls OnNativeFocusChanged, which queues
 * the path onto the event core. There HandleFocusEvent caches the path and resolves it for each
 * watched, enabled source through its binding. UpdateFocusStatus compares the result with the
 * stored status, and FocusChanged is raised for each real change.
 */
using QECommon;

namespace QuantumOSC.Features;

internal sealed partial class FocusManager : IDisposable
{
    public FocusManager()
        : this(null)
    {
    }

    /// <summary>
    /// The factory lets a different watcher be supplied; it receives OnNativeFocusChanged as its
    /// callback. Without one, the Windows watcher is used.
    /// </summary>
    internal FocusManager(Func<Action<string>, FocusWatcher>? focusWatcherFactory)
    {
        m_DisposeCancellationTokenSource = new();
        m_CommandCore = new(
            "Focus.Command",
            HandleCommand);
        m_FocusEventCore = new(
            "Focus.Event",
            HandleFocusEvent);
        m_FocusWatcher = focusWatcherFactory?.Invoke(OnNativeFocusChanged) ?? CreatePlatformFocusWatcher();
    }

    private FocusWatcher CreatePlatformFocusWatcher()
    {
        return new WindowsFocusWatcher(OnNativeFocusChanged);
    }

    /// <summary>
    /// Starting a second time returns true. m_bStarted is set only at the end, so commands handled
    /// during startup still see IsStarted false.
    /// </summary>
    public bool Start()
    {
        lock (m_StateLock)
        {
            QEDebug.QE.Verify(!m_bDisposed);
            if (m_bStarted)
            {
                return true;
            }
        }

        var bCommandCoreStarted = m_CommandCore.Start(m_DisposeCancellationTokenSource.Token);
        if (!bCommandCoreStarted)
        {
            QEDebug.Log.Error("[Focus] Failed to start command core.");
            return false;
        }

        var bEventCoreStarted = m_FocusEventCore.Start(m_DisposeCancellationTokenSource.Token);
        if (!bEventCoreStarted)
        {
            m_CommandCore.Stop();
            QEDebug.Log.Error("[Focus] Failed to start event core.");
            return false;
        }

        // The native watcher starts only if some source is already enabled. Otherwise it starts
        // later, when HandleEnableSource runs.
        var bFocusWatcherStarted = !HasEnabledSources() || ApplyNativeMonitorState(true);
        if (!bFocusWatcherStarted)
        {
            m_CommandCore.Stop();
            m_FocusEventCore.Stop();
            QEDebug.Log.Error("[Focus] Failed to start focus watcher.");
            return false;
        }

        lock (m_StateLock)
        {
            m_bStarted = true;
        }

        return true;
    }

    /// <summary>
    /// The answer arrives asynchronously through FocusChanged, not as a return value.
    /// </summary>
    public void QueryStatusInfo(FOCUS_SOURCE source)
    {
        m_CommandCore.Submit(new FocusCommand(FocusCommandType.QueryFocus, [], source));
    }

    /// <summary>
    /// An unregistered source, and a registered one with no stored status, both report an empty
    /// path and Focused 0. Focused is 1 only for a stored focused entry.
    /// </summary>
    public FOCUS_STATUS_INFO GetStatusInfo(FOCUS_SOURCE source)
    {
        if (!HasRegistration(source))
        {
            return new FOCUS_STATUS_INFO
            {
                Path = string.Empty,
                Focused = 0,
                Source = source,
            };
        }

        lock (m_FocusStatusLock)
        {
            if (!m_FocusStatuses.TryGetValue(source, out var focusStatus))
            {
                return new FOCUS_STATUS_INFO
                {
                    Path = string.Empty,
                    Focused = 0,
                    Source = source,
                };
            }

            return new FOCUS_STATUS_INFO
            {
                Path = focusStatus.TargetPath,
                Focused = (byte)(focusStatus.Focused ? 1 : 0),
                Source = source,
            };
        }
    }

    public void WatchTargetList(in FOCUS_SUBSCRIBE_INFO[] subscriptions)
    {
        m_CommandCore.Submit(new FocusCommand(FocusCommandType.WatchTargetList, subscriptions));
    }

    public void WatchTarget(in FOCUS_SUBSCRIBE_INFO subscription)
    {
        // Wrapped as a one-element array; HandleCommand verifies that length.
        m_CommandCore.Submit(new FocusCommand(FocusCommandType.WatchTarget, [subscription]));
    }

    public void UnwatchTarget(in FOCUS_SUBSCRIBE_INFO subscription)
    {
        m_CommandCore.Submit(new FocusCommand(FocusCommandType.UnwatchTarget, [subscription]));
    }

    /// <summary>
    /// The flag is cleared first, so handlers still running see IsStarted false and skip their
    /// refreshes. The native watcher is stopped before both dispatchers.
    /// </summary>
    public void Stop()
    {
        lock (m_StateLock)
        {
            if (!m_bStarted)
            {
                return;
            }

            m_bStarted = false;
        }

        ApplyNativeMonitorState(false);
        m_CommandCore.Stop();
        m_FocusEventCore.Stop();
    }

    /// <summary>
    /// Cancelling first cancels the tokens linked into both cores, so queued handlers see
    /// cancellation. The watcher is disposed before the cores stop, and the token source is
    /// disposed last, after both cores no longer use it.
    /// </summary>
    public void Dispose()
    {
        lock (m_StateLock)
        {
            if (m_bDisposed)
            {
                return;
            }

            m_bDisposed = true;
        }

        m_DisposeCancellationTokenSource.Cancel();
        m_FocusWatcher.Dispose();
        m_CommandCore.Stop();
        m_FocusEventCore.Stop();
        m_DisposeCancellationTokenSource.Dispose();
    }

    /// <summary>
    /// Callback from the native watcher. After Dispose the path is dropped; otherwise it is queued
    /// so that resolution runs in order on the event core.
    /// </summary>
    private void OnNativeFocusChanged(string? focusedPath)
    {
        lock (m_StateLock)
        {
            if (m_bDisposed)
            {
                return;
            }
        }

        m_FocusEventCore.Submit(focusedPath);
    }

    private void HandleCommand(FocusCommand command, CancellationToken ct)
    {
        // Commands still queued after Stop or Dispose are skipped.
        if (ct.IsCancellationRequested)
        {
            return;
        }

        switch (command.Type)
        {
            case FocusCommandType.QueryFocus:
                HandleQueryFocus(command.Source);
                break;
            case FocusCommandType.WatchTargetList:
                {
                    var subscriptions = command.Subscription!;
                    HandleWatchTargetList(in subscriptions);
                    break;
                }
            case FocusCommandType.WatchTarget:
                QEDebug.QE.Verify(command.Subscription!.Length == 1);
                HandleWatchTarget(in command.Subscription[0], true);
                break;
            case FocusCommandType.UnwatchTarget:
                QEDebug.QE.Verify(command.Subscription!.Length == 1);
                HandleUnwatchTarget(in command.Subscription[0]);
                break;
            case FocusCommandType.EnableSource:
                HandleEnableSource(command.Source);
                break;
            case FocusCommandType.DisableSource:
                HandleDisableSource(command.Source);
                break;
            default:
                break;
        }
    }

    private void HandleFocusEvent(string? focusedPath, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // The cached path is what later refreshes and watch commands publish against.
        lock (m_FocusStatusLock)
        {
            m_pCurrentFocusedPath = focusedPath;
        }

        FOCUS_SOURCE[] sources;
        lock (m_SourceRegistrationLock)
        {
            // Only sources with at least one watch subscription are considered; the key list is
            // copied so the lock is not held while publishing.
            sources = [.. m_SourceRegistrationCounts.Keys];
        }

        PublishFocusChanges(sources, focusedPath);
    }

    /// <summary>
    /// All changes are computed first and raised afterwards, so FocusChanged runs outside
    /// m_FocusStatusLock. PublishFocusChange then re-reads each status through GetStatusInfo. A
    /// blank focused path skips resolution and counts as focus lost for every enabled source.
    /// </summary>
    private void PublishFocusChanges(IReadOnlyList<FOCUS_SOURCE> sources, string? focusedPath, bool bForce = false)
    {
        List<FocusChangedInfo> focusChangedInfos = [];

        foreach (var source in sources)
        {
            if (!IsSourceEnabled(source))
            {
                continue;
            }

            var resolvedTargetPath = string.Empty;
            if (!string.IsNullOrWhiteSpace(focusedPath))
            {
                resolvedTargetPath = ResolveFocusedTargetPath(source, focusedPath);
            }

            var focusChangedInfo = UpdateFocusStatus(source, resolvedTargetPath, bForce);
            if (focusChangedInfo != null)
            {
                focusChangedInfos.Add(focusChangedInfo.Value);
            }
        }

        foreach (var focusChangedInfo in focusChangedInfos)
        {
            PublishFocusChange(focusChangedInfo);
        }
    }

    private void PublishFocusChange(FocusChangedInfo focusChangedInfo)
    {
        QEDebug.Log.Info($"[Focus] Target state changed. Source={focusChangedInfo.Source}, State={focusChangedInfo.State}, Path={focusChangedInfo.TargetPath}.");
        FocusChanged?.Invoke(GetStatusInfo(focusChangedInfo.Source));
    }

    private FocusChangedInfo? UpdateFocusStatus(FOCUS_SOURCE source, string resolvedTargetPath, bool bForce)
    {
        lock (m_FocusStatusLock)
        {
            // Example: a source stored as focused on "C:\Game" and now given a blank path has its
            // entry removed and yields WithoutFocus. A source with no entry yields nothing.
            if (string.IsNullOrWhiteSpace(resolvedTargetPath))
            {
                if (!m_FocusStatuses.Remove(source, out var focusState) || !focusState.Focused)
                {
                    return null;
                }

                return new FocusChangedInfo(source, null, FocusState.WithoutFocus);
            }

            // Example: stored "C:\Game" focused and resolved "C:\Game" gives no event unless
            // forced. A different path, or bForce, stores the new path and reports WithFocus.
            if (!bForce &&
                m_FocusStatuses.TryGetValue(source, out var currentFocusStatus) &&
                currentFocusStatus.Focused &&
                string.Equals(currentFocusStatus.TargetPath, resolvedTargetPath, StringComparison.Ordinal))
            {
                return null;
            }

            m_FocusStatuses[source] = new FocusStatusState(resolvedTargetPath, true);
            return new FocusChangedInfo(source, resolvedTargetPath, FocusState.WithFocus);
        }
    }

    /// <summary>
    /// Trailing separators are trimmed so that, on Windows, "C:\Games\X\" and "C:\Games\X" match
    /// under the ordinal comparison in UpdateFocusStatus. If GetFullPath throws, the raw text is
    /// trimmed of whitespace and trailing separators instead.
    /// </summary>
    private static string NormalizeResolvedTargetPath(string resolvedTargetPath)
    {
        if (string.IsNullOrWhiteSpace(resolvedTargetPath))
        {
            return string.Empty;
        }

        try
        {
            return Path.GetFullPath(resolvedTargetPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
        catch
        {
            return resolvedTargetPath.Trim().TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }

    private bool IsStarted()
    {
        lock (m_StateLock)
        {
            // Dispose does not clear m_bStarted, so the disposed flag is checked here as well.
            return m_bStarted && !m_bDisposed;
        }
    }

    /// <summary>
    /// Returns at once when the watcher is already in the requested state. The watcher's own Start
    /// and Stop run outside m_StateLock, and the flag changes only after they return. A failed
    /// start leaves the flag false, so a later call tries again; stopping always reports success.
    /// </summary>
    private bool ApplyNativeMonitorState(bool enabled)
    {
        lock (m_StateLock)
        {
            if (m_bDisposed)
            {
                QEDebug.Log.Error("[Focus] Apply native monitor state failed because focus manager is disposed.");
                return false;
            }

            if (enabled)
            {
                if (m_bNativeMonitorStarted)
                {
                    return true;
                }
            }
            else
            {
                if (!m_bNativeMonitorStarted)
                {
                    return true;
                }
            }
        }

        if (enabled)
        {
            var bWatcherStarted = m_FocusWatcher.Start();
            if (!bWatcherStarted)
            {
                QEDebug.Log.Error("[Focus] Failed to start native focus watcher.");
                return false;
            }

            lock (m_StateLock)
            {
                m_bNativeMonitorStarted = true;
            }

            return true;
        }
        else
        {
            m_FocusWatcher.Stop();
            lock (m_StateLock)
            {
                m_bNativeMonitorStarted = false;
            }

            return true;
        }
    }
}
