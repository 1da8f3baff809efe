/*
 * Manages which focus sources have a registered binding, which are enabled, and how many watch
 * subscriptions each has. Public enable and disable calls change the enabled set at once and queue
 * a command. The queued handlers run later on the command dispatcher and re-read that set, so they
 * act on its latest state rather than on the call that queued them. Watch handlers resolve the
 * cached focused path through a source's binding and publish the result through the shared status
 * table.
 */
using QECommon;
using System.Collections.Generic;
using System.Linq;

namespace QuantumOSC.Features;

internal sealed partial class FocusManager
{
    /// <summary>
    /// Bindings must all be registered before Start; each source may be registered once, and a
    /// second registration for the same source fails verification.
    /// </summary>
    public void RegisterListener(FOCUS_SOURCE source, IWindowFocusMonitorBinding binding)
    {
        ArgumentNullException.ThrowIfNull(binding);

        lock (m_RegistrationLock)
        {
            QEDebug.QE.Verify(!m_bDisposed);
            QEDebug.QE.Verify(!m_bStarted);
            QEDebug.QE.Verify(!m_Registrations.ContainsKey(source));

            m_Registrations[source] = binding;
        }
    }

    public void EnableSource(FOCUS_SOURCE source)
    {
        // Add returns false for a source that is already enabled, so a command is queued only on a
        // real change. If the dispatcher is not started yet, Submit logs and drops the command,
        // but the set still changes, and Start checks it.
        var bEnabled = false;
        lock (m_SourceEnableLock)
        {
            bEnabled = m_EnabledSources.Add(source);
        }

        if (bEnabled)
        {
            m_CommandCore.Submit(new FocusCommand(FocusCommandType.EnableSource, null, source));
        }
    }

    public void DisableSource(FOCUS_SOURCE source)
    {
        var bDisabled = false;
        lock (m_SourceEnableLock)
        {
            bDisabled = m_EnabledSources.Remove(source);
        }

        if (bDisabled)
        {
            m_CommandCore.Submit(new FocusCommand(FocusCommandType.DisableSource, null, source));
        }
    }

    /// <summary>
    /// Duplicates in the input collapse into the set. Example: enabled {A,B} and input {B,C} gives
    /// enable C, then disable A.
    /// </summary>
    public void SyncEnabledSources(IEnumerable<FOCUS_SOURCE> sources)
    {
        ArgumentNullException.ThrowIfNull(sources);

        HashSet<FOCUS_SOURCE> nextEnabledSources = [];
        foreach (var source in sources)
        {
            nextEnabledSources.Add(source);
        }

        FOCUS_SOURCE[] sourcesToEnable;
        FOCUS_SOURCE[] sourcesToDisable;
        // Only the diff is computed under the lock. Enable and Disable re-check the set
        // themselves, so a change made in between is not applied twice.
        lock (m_SourceEnableLock)
        {
            sourcesToEnable = [.. nextEnabledSources.Where(source => !m_EnabledSources.Contains(source))];
            sourcesToDisable = [.. m_EnabledSources.Where(source => !nextEnabledSources.Contains(source))];
        }

        // Enables are queued before disables, so when A is disabled the set already holds C. The
        // disable handler then sees a non-empty set and leaves the native monitor running.
        foreach (var source in sourcesToEnable)
        {
            EnableSource(source);
        }

        foreach (var source in sourcesToDisable)
        {
            DisableSource(source);
        }
    }

    private bool HasRegistration(FOCUS_SOURCE source)
    {
        lock (m_RegistrationLock)
        {
            return m_Registrations.ContainsKey(source);
        }
    }

    private IWindowFocusMonitorBinding? GetRegistration(FOCUS_SOURCE source)
    {
        lock (m_RegistrationLock)
        {
            m_Registrations.TryGetValue(source, out var binding);
            return binding;
        }
    }

    /// <summary>
    /// A source with no binding resolves to an empty path, which UpdateFocusStatus treats as not
    /// focused.
    /// </summary>
    private string ResolveFocusedTargetPath(FOCUS_SOURCE source, string? focusedPath)
    {
        var binding = GetRegistration(source);
        if (binding == null)
        {
            return string.Empty;
        }

        return NormalizeResolvedTargetPath(binding.ResolveFocusedTargetPath(source, focusedPath));
    }

    /// <summary>
    /// Reports the stored status as it stands; no new native query is made.
    /// </summary>
    private void HandleQueryFocus(FOCUS_SOURCE source)
    {
        FocusChanged?.Invoke(GetStatusInfo(source));
    }

    /// <summary>
    /// All subscriptions are registered first without a refresh each. The native focused path is
    /// then read once and every listed source is refreshed. A source listed twice is refreshed
    /// twice.
    /// </summary>
    private void HandleWatchTargetList(in FOCUS_SUBSCRIBE_INFO[] subscriptions)
    {
        foreach (var subscription in subscriptions)
        {
            HandleWatchTarget(in subscription, false);
        }

        SyncCurrentFocusPathFromNative();
        foreach (var source in subscriptions.Select(item => item.Source))
        {
            RefreshSourceFocusState(source);
        }
    }

    private void HandleWatchTarget(in FOCUS_SUBSCRIBE_INFO subscription, bool bRefresh)
    {
        QEDebug.Log.Info($"[Focus] Watch {subscription.Source} {subscription.Path} {subscription.Ext}");
        // A subscription for a source with no binding is logged and then ignored, so it is not
        // counted.
        var register = GetRegistration(subscription.Source);
        if (register == null)
        {
            return;
        }

        // Counting the source makes HandleFocusEvent include it in later native focus changes.
        TrackRegisteredSource(subscription.Source);
        register.RegisterFocusSubscription(in subscription);

        if (bRefresh)
        {
            RefreshSourceFocusState(subscription.Source);
        }
    }

    private void HandleUnwatchTarget(in FOCUS_SUBSCRIBE_INFO subscription)
    {
        QEDebug.Log.Info($"[Focus] Unwatch {subscription.Source} {subscription.Path} {subscription.Ext}");
        var register = GetRegistration(subscription.Source);
        if (register == null)
        {
            return;
        }

        register.UnregisterFocusSubscription(in subscription);
        ReleaseRegisteredSource(subscription.Source);
    }

    private void HandleEnableSource(FOCUS_SOURCE source)
    {
        QEDebug.Log.Info($"[Focus] Enable {source}");
        var bStartMonitor = false;
        lock (m_SourceEnableLock)
        {
            // The source may have been disabled again after this command was queued; in that case
            // the monitor is left as it is.
            if (!m_EnabledSources.Contains(source))
            {
                return;
            }

            bStartMonitor = m_EnabledSources.Count >= 1;
        }

        // The native watcher is touched only while the manager is started. ApplyNativeMonitorState
        // returns at once if the watcher is already running.
        if (bStartMonitor && IsStarted() && !ApplyNativeMonitorState(true))
        {
            QEDebug.Log.Error($"[Focus] Failed to start focus watcher for source={source}.");
            return;
        }
    }

    private void HandleDisableSource(FOCUS_SOURCE source)
    {
        QEDebug.Log.Info($"[Focus] Disable {source}");
        var bStopMonitor = false;
        lock (m_SourceEnableLock)
        {
            // If the source was re-enabled before this command ran, nothing is stopped. The
            // watcher stops only when no source at all remains enabled.
            if (m_EnabledSources.Contains(source))
            {
                return;
            }

            bStopMonitor = m_EnabledSources.Count == 0;
        }

        if (bStopMonitor && IsStarted())
        {
            ApplyNativeMonitorState(false);
        }
    }

    /// <summary>
    /// Reference count of watch subscriptions per source. A source is a key only while its count is
    /// at least 1.
    /// </summary>
    private void TrackRegisteredSource(FOCUS_SOURCE source)
    {
        lock (m_SourceRegistrationLock)
        {
            if (!m_SourceRegistrationCounts.TryGetValue(source, out var count))
            {
                m_SourceRegistrationCounts[source] = 1;
                return;
            }

            m_SourceRegistrationCounts[source] = count + 1;
        }
    }

    private void ReleaseRegisteredSource(FOCUS_SOURCE source)
    {
        lock (m_SourceRegistrationLock)
        {
            if (!m_SourceRegistrationCounts.TryGetValue(source, out var count))
            {
                return;
            }

            // A count of 1 removes the key, so the source drops out of focus-event publishing.
            // Releasing a source that has no count does nothing.
            if (count <= 1)
            {
                m_SourceRegistrationCounts.Remove(source);
                return;
            }

            m_SourceRegistrationCounts[source] = count - 1;
        }
    }

    private void RefreshSourceFocusState(FOCUS_SOURCE source)
    {
        if (!IsStarted())
        {
            return;
        }

        string? focusedPath;
        lock (m_FocusStatusLock)
        {
            focusedPath = m_pCurrentFocusedPath;
        }

        if (!IsSourceEnabled(source))
        {
            return;
        }

        // Forced, so a focused target is reported again even if it is unchanged. With a blank
        // cached path, an event follows only when the source was focused before.
        PublishFocusChanges([source], focusedPath, bForce: true);
    }

    /// <summary>
    /// Replaces the cached path with a fresh native read, so a refresh does not depend on the last
    /// queued focus event having run.
    /// </summary>
    private void SyncCurrentFocusPathFromNative()
    {
        var nativeFocusedPath = m_FocusWatcher.RefreshCurrentFocusedPathFromNative();
        lock (m_FocusStatusLock)
        {
            m_pCurrentFocusedPath = nativeFocusedPath;
        }
    }

    private bool HasEnabledSources()
    {
        lock (m_SourceEnableLock)
        {
            return m_EnabledSources.Count > 0;
        }
    }

    private bool IsSourceEnabled(FOCUS_SOURCE source)
    {
        lock (m_SourceEnableLock)
        {
            return m_EnabledSources.Contains(source);
        }
    }
}
