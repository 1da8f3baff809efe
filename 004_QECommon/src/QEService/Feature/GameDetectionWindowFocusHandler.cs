/*
 * Turns window-focus reports for tracked game paths into profile switches, and shows an overlay
 * while a switch is under way. UpdateGameInfoList builds the subscription array and the
 * path-to-game map from the game list. Start registers this handler with the focus monitor and
 * pushes those subscriptions. Focus reports are moved onto the message owner before they are
 * handled. A lock-guarded IDLE/PROCESSING/PENDING state runs one switch at a time and keeps only
 * the newest waiting request. That request is sent once the switcher reports failure, or once the
 * timer armed at switch start elapses. Stop unregisters the handler, hides the overlay and resets
 * the state.
 */
using static QEDebug.QE;
using QECommon;
using QECommon.Feature;
using static QECommon.Feature.WindowFocusMonitorFeature;

namespace QEService.Feature;

internal class GameDetectionWindowFocusHandler :
    QECommon.Feature.WindowFocusMonitorFeature.IServiceListener
{
    // impl: called from other thread
    public GameDetectionWindowFocusHandler(MessageOwner messageOwner, IProfileSwitcher profileSwitcher, GameDetectionOverlayCallbacks? callbacks)
        : this(new QECommon.Feature.WindowFocusMonitorFeature.Service(), messageOwner, profileSwitcher, callbacks)
    {
    }
    /// <summary>
    /// Takes the focus monitor service as a parameter; the public constructor passes in a new
    /// Service.
    /// </summary>
    internal GameDetectionWindowFocusHandler(
        QECommon.Feature.WindowFocusMonitorFeature.Service windowFocusMonitorFeature,
        MessageOwner messageOwner, IProfileSwitcher profileSwitcher,
        GameDetectionOverlayCallbacks? callbacks)
    {
        m_MessageOwner = messageOwner;
        m_WindowFocusMonitorFeature = windowFocusMonitorFeature;
        m_pProfileSwitcher = profileSwitcher;
        m_GameDetectionOverlayCallbacks = callbacks;
        // A one-shot timer: each Start fires Elapsed once, SWITCH_TIMEOUT ms later.
        // OnProfileSwitchStarted restarts it for every switch.
        m_ProfileSwitchTimer.AutoReset = false;
        m_ProfileSwitchTimer.Interval = SWITCH_TIMEOUT;
    }
    // impl: called from other thread
    public void UpdateGameInfoList(in GAME_INFO_LIST value)
    {
        // Stays empty unless a default-game entry has its profile enabled. An empty id makes
        // SwtichToDesktopProfile do nothing.
        string linkedProfileId = string.Empty;
        StringComparer comparer = GameDetectionPathFilter.GetStringComparer();
        // Keys are normalized paths compared with the path filter's comparer, so the first game
        // listed for a path wins and later duplicates are skipped.
        Dictionary<string, FOCUS_SUBSCRIBE_INFO> primarySubscriptions = new(comparer);
        Dictionary<string, FOCUS_SUBSCRIBE_INFO> relocateSubscriptions = new(comparer);
        Dictionary<string, GAME_INFO> primaryTrackedGames = new(comparer);
        Dictionary<string, GAME_INFO> relocateTrackedGames = new(comparer);

        foreach (GAME_INFO gameInfo in value.GameInfoList ?? Array.Empty<GAME_INFO>())
        {
            // The default game is never subscribed. It only supplies the desktop profile id, and
            // only when its profile is enabled. If several such entries are enabled, the last one
            // wins.
            if (GameDetectionDefaultGame.IsDefaultGame(gameInfo))
            {
                if (gameInfo.ProfileEnabled)
                {
                    linkedProfileId = gameInfo.LinkedProfileId;
                }

                continue;
            }

            // Removed and uninstalled games get no subscription and cannot trigger a switch.
            if (gameInfo.Removed || gameInfo.Uninstalled)
            {
                continue;
            }

            string normalizedPath = GameDetectionPathFilter.NormalizeGamePath(gameInfo.Path);
            // Paths that normalize to blank are dropped, together with their relocate paths.
            if (string.IsNullOrWhiteSpace(normalizedPath))
            {
                continue;
            }

            if (!primarySubscriptions.ContainsKey(normalizedPath))
            {
                primarySubscriptions[normalizedPath] = new FOCUS_SUBSCRIBE_INFO
                {
                    Path = normalizedPath,
                    Source = FOCUS_SOURCE.GAME_DETECTION,
                    Ext = gameInfo.GamePlatform
                };
                primaryTrackedGames[normalizedPath] = gameInfo;
            }

            if (gameInfo.RelocatePathList == null)
            {
                continue;
            }

            // Relocate paths map to the same game. A relocate path already taken as a primary
            // path, or by an earlier relocate path, is skipped.
            foreach (string relocatePath in gameInfo.RelocatePathList)
            {
                string normalizedRelocatePath = GameDetectionPathFilter.NormalizeGamePath(relocatePath);
                if (string.IsNullOrWhiteSpace(normalizedRelocatePath)
                    || primarySubscriptions.ContainsKey(normalizedRelocatePath)
                    || relocateSubscriptions.ContainsKey(normalizedRelocatePath))
                {
                    continue;
                }

                relocateSubscriptions[normalizedRelocatePath] = new FOCUS_SUBSCRIBE_INFO
                {
                    Path = normalizedRelocatePath,
                    Source = FOCUS_SOURCE.GAME_DETECTION,
                    Ext = gameInfo.GamePlatform
                };
                relocateTrackedGames[normalizedRelocatePath] = gameInfo;
            }
        }

        m_DesktopLinkedProfileId = linkedProfileId;
        // A later game's primary path can equal an earlier game's relocate path, so both
        // dictionaries then hold it. The filter drops the relocate entry so the primary one wins.
        // Example: game A relocates to "x" and game B's primary path is "x"; only B's subscription
        // for "x" remains.
        m_TrackedSubscriptions = primarySubscriptions
            .Concat(relocateSubscriptions.Where(kvp => !primarySubscriptions.ContainsKey(kvp.Key)))
            .Select(item => item.Value)
            .ToArray();
        // Primary entries take precedence here in the same way. The result is copied into a
        // dictionary keyed case-insensitively, replacing the old map as a whole.
        m_TrackedGames = new Dictionary<string, GAME_INFO>(
            primaryTrackedGames
                .Concat(relocateTrackedGames.Where(kvp => !primaryTrackedGames.ContainsKey(kvp.Key)))
                .ToDictionary(item => item.Key, item => item.Value, StringComparer.OrdinalIgnoreCase),
            StringComparer.OrdinalIgnoreCase);

        // Before Start only the data is stored, and Start pushes it later. Once started, the
        // subscriptions are replaced at once and a fresh status is requested for the
        // GAME_DETECTION source.
        if (m_bStarted)
        {
            m_WindowFocusMonitorFeature.SetupSubscriptions(
                FOCUS_SOURCE.GAME_DETECTION,
                GetTrackedSubscriptions()
                );
            m_WindowFocusMonitorFeature.RequestStatus(new FOCUS_SOURCE_INFO
            {
                Source = FOCUS_SOURCE.GAME_DETECTION
            });
        }
    }
    // impl: called from other thread
    public virtual void Start()
    {
        // A repeated Start does nothing, so the Elapsed handler is attached once per start,
        // matching the single detach in Stop.
        if (m_bStarted)
        {
            return;
        }

        m_bStarted = true;
        m_ProfileSwitchTimer.Elapsed += OnProfileSwitchTimeout;
        Verify(m_pProfileSwitcher != null);
        // The listener is registered before the status request, so the reply to that request has a
        // listener to reach.
        m_WindowFocusMonitorFeature.RegisterListener(FOCUS_SOURCE.GAME_DETECTION, this);
        m_WindowFocusMonitorFeature.SetupSubscriptions(
            FOCUS_SOURCE.GAME_DETECTION,
            GetTrackedSubscriptions()
        );
        m_WindowFocusMonitorFeature.RequestStatus(new FOCUS_SOURCE_INFO
        {
            Source = FOCUS_SOURCE.GAME_DETECTION
        });
    }
    // impl: called from other thread
    public virtual void Stop()
    {
        // Stop before Start, or a second Stop, does nothing.
        if (!m_bStarted)
        {
            return;
        }

        // Cleared first, so callbacks already queued on the message owner see it and return early.
        m_bStarted = false;
        m_WindowFocusMonitorFeature.UnregisterListener(FOCUS_SOURCE.GAME_DETECTION);
        m_ProfileSwitchTimer.Elapsed -= OnProfileSwitchTimeout;
        HideOverlayUI();
        CancelSwitchPendingProfile();
        m_ProfileSwitchTimer.Stop();
    }

    void QECommon.Feature.WindowFocusMonitorFeature.IServiceListener.OnFocusStatusInfo(
        in FOCUS_STATUS_INFO value)
    {
        // A copy is needed because an in parameter cannot be captured by a lambda.
        FOCUS_STATUS_INFO tempValue = value;
        m_MessageOwner.AsyncExecute(() =>
        {
            InvalidFocusStatusInfo(in tempValue);
        });
    }
    // impl: called from IPC
    private void InvalidFocusStatusInfo(in FOCUS_STATUS_INFO value)
    {
        if (value.Source != FOCUS_SOURCE.GAME_DETECTION)
        {
            return;
        }
        if (!m_bStarted)
        {
            return;
        }
        // A tracked game gaining focus switches to its profile; an untracked path or lost focus
        // falls back to the desktop profile.
        if(BYTE.Convert(value.Focused))
        {
            string normalizedPath = GameDetectionPathFilter.NormalizeGamePath(value.Path);
            if (string.IsNullOrWhiteSpace(normalizedPath))
            {
                QEDebug.Log.Warning($"[GameDetection] Cannot switch profile, game path format incorrect:{value.Path}" );
                return;
            }

            if (!TryGetTrackedGameByPath(normalizedPath, out GAME_INFO trackedGame))
            {
                // A focused path that is not tracked falls back to the desktop profile.
                QEDebug.Log.Warning($"[GameDetection] Cannot switch profile, not found watch game path:{normalizedPath}, try to switch desktop!");
                SwtichToDesktopProfile();
                return;
            }

            // Games with no linked id, or with a disabled profile, leave the current profile
            // unchanged; they do not fall back to desktop.
            if (string.IsNullOrEmpty(trackedGame.LinkedProfileId))
            {
                QEDebug.Log.Info($"[GameDetection] Ignoring game with empty linked profile ID:{normalizedPath}");
                return;
            }

            if (!trackedGame.ProfileEnabled)
            {
                QEDebug.Log.Info($"[GameDetection] Ignoring game with disable linked profile ID:{normalizedPath}");
                return;
            }

            // The game name goes in as Context, and OnProfileSwitchStarted reads it back as the
            // overlay's game name.
            PROFILE_SWITCH_INFO switchInfo = new
            (
                trackedGame.LinkedProfileId,
                new ProfileSwitchCallbacks
                {
                    OnProfileSwitchStarted = OnProfileSwitchStarted,
                    OnProfileSwitchFinished = OnProfileSwitchFinished,
                    OnProfileSwitchFailed = OnProfileSwitchFailed,
                },
                trackedGame.Name
            );

            TrySwitchPreset(switchInfo);
        }
        else
        {
            SwtichToDesktopProfile();
        }
    }
    // impl: called from IPC
    private void SwtichToDesktopProfile()
    {
        // With no enabled desktop profile id, losing focus switches nothing.
        if (m_DesktopLinkedProfileId.Length > 0)
        {

            PROFILE_SWITCH_INFO switchInfo = new
            (
                m_DesktopLinkedProfileId,
                new ProfileSwitchCallbacks
                {
                    OnProfileSwitchStarted = OnProfileSwitchStarted,
                    OnProfileSwitchFinished = OnProfileSwitchFinished,
                    OnProfileSwitchFailed = OnProfileSwitchFailed,
                },
                "Desktop"
            );
            TrySwitchPreset(switchInfo);
        }
    }
    // impl: called from IPC
    private void TrySwitchPreset(in PROFILE_SWITCH_INFO value)
    {
        // In IDLE the request is sent at once and the state becomes PROCESSING. While busy, the
        // request only overwrites the stored info and the state becomes PENDING, so older waiting
        // requests are dropped. Example: requests A, B and C arrive together; A is sent, B waits,
        // then C replaces B and is sent when A's switch ends.
        lock (m_ProfileSwitchObject)
        {
            switch (m_SwitchProfileStatus)
            {
                case SwitchProfileStatus.IDLE:
                    {
                        m_SwitchProfileStatus = SwitchProfileStatus.PROCESSING;
                        m_pProfileSwitchInfo = value;

                        QEDebug.Log.Info($"[Profile] Trying to switch preset asynchronously: {value.Context}");

                        m_pProfileSwitcher?.TrySwitchPresetAsync( in value );
                        break;
                    }
                case SwitchProfileStatus.PROCESSING:
                case SwitchProfileStatus.PENDING:
                    {
                        m_pProfileSwitchInfo = value;
                        m_SwitchProfileStatus = SwitchProfileStatus.PENDING;
                        break;
                    }
                default:
                    {
                        Verify(false, $"Unexpected switch profile status:{m_SwitchProfileStatus}");
                        break;
                    }
            }
        }
    }
    // impl: called from IPC
    private void TrySwitchPendingProfile()
    {
        // Runs when a switch ends, through the timer or a failure. PROCESSING goes back to IDLE.
        // PENDING sends the stored request and stays PROCESSING, so that request's own end runs
        // this again.
        lock (m_ProfileSwitchObject)
        {
            switch (m_SwitchProfileStatus)
            {
                case SwitchProfileStatus.PROCESSING:
                    {
                        m_SwitchProfileStatus = SwitchProfileStatus.IDLE;
                        break;
                    }
                case SwitchProfileStatus.PENDING:
                    {
                        Verify(m_pProfileSwitchInfo != null);
                        m_SwitchProfileStatus = SwitchProfileStatus.PROCESSING;

                        // The stored info is kept after sending; only CancelSwitchPendingProfile
                        // clears it.
                        QEDebug.Log.Info($"[Profile] Trying to switch preset asynchronously: {m_pProfileSwitchInfo.Value.Context}");

                        m_pProfileSwitcher?.TrySwitchPresetAsync(m_pProfileSwitchInfo.Value);
                        break;
                    }

                case SwitchProfileStatus.IDLE:
                default:
                    {
                        Verify(false, $"Unexpected switch profile status:{m_SwitchProfileStatus}");
                        break;
                    }
            }
        }
    }
    /// <summary>
    /// Drops any waiting request and returns to IDLE unconditionally; Stop uses it.
    /// </summary>
    private void CancelSwitchPendingProfile()
    {
        lock (m_ProfileSwitchObject)
        {
            m_SwitchProfileStatus = SwitchProfileStatus.IDLE;
            m_pProfileSwitchInfo = null;
        }
    }
    // impl: called from IPC
    private void OnProfileSwitchStarted(in PROFILE_SWITCH_STATUS value)
    {
        PROFILE_SWITCH_STATUS tempValue = value;
        m_MessageOwner.AsyncExecute(() =>
        {
            if (!m_bStarted)
            {
                return;
            }

            // Context is always a string name here, because both places that build
            // PROFILE_SWITCH_INFO pass the game name or "Desktop".
            Verify ( tempValue.Context is string );
            ShowOverlayUI(
                new ()
                {
                    GameName = (string)tempValue.Context,
                    ProfileName = tempValue.ProfileName,
                    ProfileId = tempValue.ProfileId,
                    ProfileIconColor = tempValue.ProfileColor ,
                    ProfileIconPath = ResolveProfileIconPath(tempValue.ProfileId)
                }
            );
            // Stop then Start restarts the countdown. A pending switch therefore waits until
            // SWITCH_TIMEOUT ms after the last switch started, unless a failure comes first.
            m_ProfileSwitchTimer.Stop();
            m_ProfileSwitchTimer.Start();
        });
    }
    // impl: called from IPC
    private void OnProfileSwitchFinished(in PROFILE_SWITCH_STATUS value)
    {
    }
    // impl: called from IPC
    private void OnProfileSwitchFailed(in PROFILE_SWITCH_FAIL value)
    {
        // A failure stops the timer and releases any pending switch immediately instead of waiting
        // out the timeout.
        m_MessageOwner.AsyncExecute(() =>
        {
            if (!m_bStarted)
            {
                return;
            }

            m_ProfileSwitchTimer.Stop();
            HideOverlayUI();
            TrySwitchPendingProfile();
        });
    }
    // impl: called from IPC
    private void OnProfileSwitchTimeout(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // System.Timers.Timer raises Elapsed on a thread-pool thread, so the work is moved onto
        // the message owner.
        m_MessageOwner.AsyncExecute(() =>
       {
           if (!m_bStarted)
           {
               return;
           }

           HideOverlayUI();
           TrySwitchPendingProfile();
       });
    }
    // impl: called from IPC
    private void ShowOverlayUI(GAME_DETECTION_OVERLAY_INFO overlayInfo)
    {
        // Overlay calls run on the callbacks' own message owner; with no callbacks given, nothing
        // happens.
        m_GameDetectionOverlayCallbacks?.MessageOwner.AsyncExecute(() =>
        {
            m_GameDetectionOverlayCallbacks?.OnShowOverlayUI(in overlayInfo);
        });
    }
    // impl: called from IPC
    private void HideOverlayUI()
    {
        m_GameDetectionOverlayCallbacks?.MessageOwner.AsyncExecute(() =>
        {
            m_GameDetectionOverlayCallbacks?.OnHideOverlayUI();
        });
    }
    /// <summary>
    /// Returns an empty string when there is no switcher, when the id is blank, or when
    /// PROFILE_ID_IMAGE_LIST has no entry for the id.
    /// </summary>
    private string ResolveProfileIconPath(string profileId)
    {
        if (m_pProfileSwitcher is null)
        {
            return string.Empty;
        }

        if (string.IsNullOrWhiteSpace(profileId))
        {
            return string.Empty;
        }
        if (ProfileGameImage.PROFILE_ID_IMAGE_LIST.TryGetValue(profileId, out string? iconPath))
        {
            return iconPath;
        }
        return string.Empty;
    }
    private FOCUS_SUBSCRIBE_INFO[] GetTrackedSubscriptions()
    {
        // Returns a copy, so the array passed to the focus monitor is separate from the stored
        // field.
        return m_TrackedSubscriptions.ToArray();
    }
    private bool TryGetTrackedGameByPath(string path, out GAME_INFO trackedGame)
    {
        return m_TrackedGames.TryGetValue(GameDetectionPathFilter.NormalizeGamePath(path), out trackedGame);
    }

    public enum SwitchProfileStatus
    {
        IDLE = 0,
        PROCESSING = 1,
        PENDING = 2
    }

    // service data
    private const int SWITCH_TIMEOUT = 3000;
    private readonly MessageOwner m_MessageOwner = null;
    private readonly QECommon.Feature.WindowFocusMonitorFeature.Service m_WindowFocusMonitorFeature = null;
    private readonly IProfileSwitcher m_pProfileSwitcher = null;
    /// <summary>
    /// The latest requested switch. It is written in IDLE as well as when busy.
    /// </summary>
    private PROFILE_SWITCH_INFO? m_pProfileSwitchInfo = null;
    private Dictionary<string, GAME_INFO> m_TrackedGames = new(StringComparer.OrdinalIgnoreCase);
    private FOCUS_SUBSCRIBE_INFO[] m_TrackedSubscriptions = Array.Empty<FOCUS_SUBSCRIBE_INFO>();
    /// <summary>
    /// Guards m_SwitchProfileStatus and m_pProfileSwitchInfo, which are changed from more than one
    /// path.
    /// </summary>
    private readonly object m_ProfileSwitchObject = new();
    private SwitchProfileStatus m_SwitchProfileStatus = SwitchProfileStatus.IDLE;

    private readonly System.Timers.Timer m_ProfileSwitchTimer = new();
    private GameDetectionOverlayCallbacks? m_GameDetectionOverlayCallbacks = null;
    private string m_DesktopLinkedProfileId = string.Empty;
    // control data
    private bool m_bStarted = false;
}
