/*
 * Turns control client IPC callbacks into commands queued on the command message owner. Each
 * command receives the event token source's token. Every callback copies its in-parameter into a
 * local before building the lambda, because an in-parameter cannot be captured. List changes,
 * additions, deletions and updates adjust which game paths each platform detector watches. The
 * enable flag starts or stops the detectors. A rescan refreshes the watch lists and hands off to
 * the rescan coordinator. Overlay show and hide go to the subscribed callbacks.
 */
using QECommon;
using QECommon.Feature;

namespace QuantumOSC.Features;

public sealed partial class DetectorManager
{
	private void SendCommandMessage(Action<CancellationToken> commandAction, CancellationToken ct = default)
	{
		QEDebug.QE.Verify(commandAction != null);

		lock (m_StateLock)
		{
			if (m_bDisposed)
				return;
		}

		// The token source is captured now, so the queued action uses this instance's token even
		// if the processor is later restarted.
		CancellationTokenSource? pEventCancellationTokenSource;
		lock (m_EventThreadStateLock)
		{
			pEventCancellationTokenSource = m_pEventCancellationTokenSource;
		}

		// A null or cancelled source means the processor is stopped, and the command is dropped
		// silently.
		if (pEventCancellationTokenSource == null || pEventCancellationTokenSource.IsCancellationRequested)
			return;

		ct.ThrowIfCancellationRequested();

		m_CommandMessageOwner.AsyncExecute(() =>
		{
			commandAction(pEventCancellationTokenSource.Token);
		});
	}

	private void OnGameInfoListChanged(in GAME_INFO_LIST value)
	{
		GAME_INFO_LIST gameInfoList = value;
		SendCommandMessage(ct =>
		{
			HandleGameInfoListChangedCommand(in gameInfoList, ct);
		});
	}

	private void HandleGameInfoListChangedCommand(in GAME_INFO_LIST value, CancellationToken ct)
	{
		RefreshGameListWatcher(in value);
	}

	private void RefreshGameListWatcher(in GAME_INFO_LIST gameInfoList)
	{
		foreach (var pDetectorPair in m_Detectors)
		{
			// Each detector gets only the games whose platform equals its key. The array may be
			// empty, and the detector refreshes its watch set from it.
			var platformGames = gameInfoList.GameInfoList.Where(gameInfo => gameInfo.GamePlatform == pDetectorPair.Key).ToArray();
			pDetectorPair.Value.RefreshGameListWatcher(platformGames);
		}
	}

	private void OnEnableDetectorChanged(in byte value)
	{
		bool enabled;

		lock (m_StateLock)
		{
			// Zero means disabled and any other byte means enabled. The first value always applies
			// because the stored flag starts null. A repeat of the current value is ignored, so
			// detectors are not started twice.
			if (!TryBuildEnableDetectorStateChange(value, m_bDetectorEnabled, out enabled))
			{
				QEDebug.Log.Info($"[GameDetection] EnableDetector: duplicate state ignored. Enabled={m_bDetectorEnabled}.");
				return;
			}
			m_bDetectorEnabled = enabled;
		}

		if (enabled)
		{
			QEDebug.Log.Info($"[GameDetection] EnableDetector: starting detectors.");
			SendCommandMessage(StartDetectors);
		}
		else
		{
			QEDebug.Log.Info($"[GameDetection] EnableDetector: stopping detectors.");
			SendCommandMessage(StopDetectors);
		}
	}

	/// <summary>
	/// Example: value 2 with current false gives enabled true and returns true. Value 0 with
	/// current false returns false.
	/// </summary>
	internal static bool TryBuildEnableDetectorStateChange(byte value, bool? currentEnabled, out bool enabled)
	{
		enabled = value != 0;
		return !currentEnabled.HasValue || currentEnabled.Value != enabled;
	}

	private void OnGameInfoAdded(in GAME_INFO value)
	{
		GAME_INFO gameInfo = value;
		SendCommandMessage(ct =>
		{
			HandleGameInfoAddedCommand(in gameInfo, ct);
		});
	}

	private void OnGameInfoDeleted(in GAME_INFO value)
	{
		GAME_INFO gameInfo = value;
		SendCommandMessage(ct =>
		{
			HandleGameInfoDeletedCommand(in gameInfo, ct);
		});
	}

	private void HandleGameInfoDeletedCommand(in GAME_INFO value, CancellationToken ct)
	{
		GetDetector(value.GamePlatform)?.UnwatchGamePath(value.Path);
	}

	private void OnGameInfoUpdated(in GAME_INFO value)
	{
		GAME_INFO gameInfo = value;
		SendCommandMessage(ct =>
		{
			HandleGameInfoUpdatedCommand(in gameInfo, ct);
		});
	}

	private void HandleGameInfoAddedCommand(in GAME_INFO value, CancellationToken ct)
	{
		// 单条新增走增量 WATCH, 只处理本条路径
		GetDetector(value.GamePlatform)?.WatchGamePath(value.Path);
	}

	private void HandleGameInfoUpdatedCommand(in GAME_INFO value, CancellationToken ct)
	{
		// A removed game is unwatched. Any other update, whatever its Uninstalled flag, is watched
		// again.
		if (value.Removed)
		{
			GetDetector(value.GamePlatform)?.UnwatchGamePath(value.Path);
			return;
		}

		GetDetector(value.GamePlatform)?.WatchGamePath(value.Path);
	}

	private void OnRescanRequested()
	{
		SendCommandMessage(HandleRescanRequestedCommand);
	}

	private void HandleRescanRequestedCommand(CancellationToken ct)
	{
		GameDetectionControlClientIPC? pIPCClient;
		lock (m_StateLock)
		{
			pIPCClient = m_pIPCClient;
		}
		if (pIPCClient == null)
			return;

		// The full list is fetched fresh from the client instead of reusing the last list that was
		// pushed.
		GAME_INFO_LIST latestGameInfoList = pIPCClient.GetGameInfoList();
		RefreshGameListWatcher(in latestGameInfoList);

		// 整轮聚合 ack 由 m_RescanCoordinator 统一触发
		m_RescanCoordinator.RequestRescan(ct);
	}

	private void OnShowOverlayUICommand(in GAME_DETECTION_OVERLAY_INFO value)
	{
		GAME_DETECTION_OVERLAY_INFO overlayInfo = value;
		SendCommandMessage(ct =>
		{
			HandleShowOverlayUICommand(in overlayInfo, ct);
		});
	}

	private void OnHideOverlayUICommand()
	{
		SendCommandMessage(HandleHideOverlayUICommand);
	}

	private void HandleShowOverlayUICommand(in GAME_DETECTION_OVERLAY_INFO value, CancellationToken ct)
	{
		SetResp<GAME_DETECTION_OVERLAY_INFO>? pOnShowOverlay;
		lock (m_OverlayCallbacksLock)
		{
			// The delegate is copied under the lock and invoked outside it, so the lock is not
			// held while the callback runs.
			pOnShowOverlay = m_pGameDetectionOverlayCallbacks?.OnShowOverlay;
		}

		if (pOnShowOverlay != null)
			pOnShowOverlay(value);
	}

	private void HandleHideOverlayUICommand(CancellationToken ct)
	{
		Action? pOnHideOverlay;
		lock (m_OverlayCallbacksLock)
		{
			pOnHideOverlay = m_pGameDetectionOverlayCallbacks?.OnHideOverlay;
		}

		pOnHideOverlay?.Invoke();
	}

	private void StartDetectors(CancellationToken ct)
	{
		foreach (GDDetector detector in m_Detectors.Values)
		{
			// Detectors disabled by the cloud override and those already running are skipped. A
			// failed start is logged and the loop moves on to the rest.
			if (!detector.IsCloudPlatformEnabled())
			{
				QEDebug.Log.Info($"[GameDetection] StartDetectors: skipping {detector.Platform()} (cloud override disabled).");
				continue;
			}

			if (detector.IsStarted())
			{
				QEDebug.Log.Info($"[GameDetection] StartDetectors: skipping {detector.Platform()} (already started).");
				continue;
			}

			if (!detector.Start())
				QEDebug.Log.Error($"[GameDetection] Failed to start detector for platform {detector.Platform()}");
		}
	}

	private void StopDetectors(CancellationToken ct)
	{
		// Stops every detector without checking its cloud state or whether it is running.
		foreach (GDDetector detector in m_Detectors.Values)
			detector.Stop();
	}
}
