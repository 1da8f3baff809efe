/*
 * Owns the platform detectors and connects them to the game detection control client over IPC. The
 * constructor starts the message processor and then builds the detectors, the rescan coordinator
 * and the storage location monitor. Start connects the IPC client, whose callbacks queue commands;
 * Stop disconnects it; Dispose tears everything down once. The client and the enable and disposed
 * flags are guarded by the state lock. The cloud snapshot is read and written only inside a
 * command handler. Game paths are normalized to full paths with trailing separators trimmed before
 * they are matched.
 */
using QECommon;
using QECommon.Feature;
using QEIPC;

namespace QuantumOSC.Features;

public sealed partial class DetectorManager : IDisposable, IWindowFocusMonitorBinding
{
	private readonly MessageProcessor m_EventMessageProcessor = new();
	private readonly object m_StateLock = new();
	private readonly object m_CustomWatchLock = new();
	private readonly object m_EventThreadStateLock = new();
	private readonly object m_FocusSubscriptionLock = new();
	private readonly Dictionary<FOCUS_SOURCE, List<FocusSubscriptionEntry>> m_FocusSubscriptions = new();
	private readonly object m_OverlayCallbacksLock = new();
	private CloudDetectRuleSnapshot? m_pCloudDetectRuleSnapshot;
	private readonly IReadOnlyDictionary<string, GDDetector> m_Detectors;
	private readonly MessageOwner m_CommandMessageOwner;
	private readonly MessageOwner m_EventMessageOwner;
	private readonly RescanRequestCoordinator m_RescanCoordinator;
	private readonly CancellationTokenSource m_DisposeCancellationTokenSource;
	private readonly StorageLocationMonitor m_StorageLocationMonitor;
	private CancellationTokenSource? m_pEventCancellationTokenSource;
	private GameDetectionControlClientIPC? m_pIPCClient;
	/// <summary>
	/// Null until the client first reports a value, which lets the first report always take effect.
	/// </summary>
	private bool? m_bDetectorEnabled;
	/// <summary>
	/// The last raw overlay flag from the client.
	/// </summary>
	private bool? m_bOverlayEnabled;
	/// <summary>
	/// The last value handed to the overlay window callback. It is compared against the raw flag to
	/// suppress repeats.
	/// </summary>
	private bool? m_bOverlayWindowEnabled;
	private Action<bool>? m_OnOverlayWindowEnabledChanged;
	private bool m_bDisposed;
	/// <summary>
	/// Set while Start connects outside the lock, so a concurrent Start returns true instead of
	/// creating a second client.
	/// </summary>
	private bool m_bStarting;
	private GAME_DETECTION_OVERLAY_CALLBACKS? m_pGameDetectionOverlayCallbacks;

	public DetectorManager()
	{
		// Both owners post to the same processor.
		m_CommandMessageOwner = new MessageOwner(m_EventMessageProcessor);
		m_EventMessageOwner = new MessageOwner(m_EventMessageProcessor);
		CancellationTokenSource pDisposeCancellationTokenSource = new();
		IReadOnlyDictionary<string, GDDetector>? pDetectors = null;

		try
		{
			// The processor starts first because the detectors built next send through
			// SendDetectorEvent and PostToDetectorCommandThread, and both drop messages unless it
			// is running.
			if (!StartEventProcessor(pDisposeCancellationTokenSource.Token))
				throw new InvalidOperationException("Failed to start GameDetection.Event core.");

			pDetectors = BuildDetectors();
			m_DisposeCancellationTokenSource = pDisposeCancellationTokenSource;
			m_Detectors = pDetectors;
			m_RescanCoordinator = new RescanRequestCoordinator(pDetectors, SendDetectorEvent);
			m_StorageLocationMonitor = new StorageLocationMonitor(OnStorageLocationsChanged);
		}
		catch (Exception ex)
		{
			// On failure the processor is stopped, the dispose source is released and the
			// exception is rethrown. BuildDetectors has already disposed any detectors it built.
			StopEventProcessor(CancellationToken.None);
			pDisposeCancellationTokenSource.Dispose();
			QEDebug.Log.Error($"[GameDetection] DetectorManager failed. {ex}");
			throw;
		}
	}

	public void Dispose()
	{
		GameDetectionControlClientIPC? pIPCClient;
		lock (m_StateLock)
		{
			// Runs only once. The client is detached under the lock so every other path sees null.
			if (m_bDisposed)
				return;

			m_bDisposed = true;
			pIPCClient = m_pIPCClient;
			m_pIPCClient = null;
		}

		// Cancelling the dispose source also cancels the linked event token, so sends stop before
		// the detectors are disposed. The IPC client stops next, then the processor, and the
		// source is released last.
		m_DisposeCancellationTokenSource.Cancel();
		m_StorageLocationMonitor.Stop();

		foreach (GDDetector oDetector in m_Detectors.Values)
			oDetector.Dispose();

		pIPCClient?.Stop();
		StopEventProcessor(CancellationToken.None);
		m_DisposeCancellationTokenSource.Dispose();
	}

	public bool Start(QEIPC.Client ipc)
	{
		QEDebug.QE.Verify(ipc != null);

		lock (m_StateLock)
		{
			QEDebug.QE.Verify(!m_bDisposed);
			// Already connected or already starting both return true.
			if (m_pIPCClient != null || m_bStarting)
				return true;

			m_bStarting = true;
		}

		GameDetectionControlClientIPC? pIPCClient = null;
		bool bStarted = false;

		try
		{
			pIPCClient = new GameDetectionControlClientIPC();

			// These delegates run when the client raises them. Most of them only queue a command.
			// OnEnableDetectorChanged and OnEnableOverlayChanged also update flags under the state
			// lock.
			GameDetectionControlClientCallbacks callbacks = new()
			{
				OnGameInfoListChanged = OnGameInfoListChanged,
				OnEnableDetectorChanged = OnEnableDetectorChanged,
				OnEnableOverlayChanged = OnEnableOverlayChanged,
				OnGameInfoAdded = OnGameInfoAdded,
				OnGameInfoDeleted = OnGameInfoDeleted,
				OnGameInfoUpdated = OnGameInfoUpdated,
				OnCloudControlConfigChanged = OnCloudControlConfigChanged,
				OnRescanGameInfoListManage = OnRescanRequested,
				OnShowOverlay = OnShowOverlayUICommand,
				OnHideOverlay = OnHideOverlayUICommand
			};

			if (!pIPCClient.Start(ipc, in callbacks))
			{
				QEDebug.Log.Error("[GameDetection] Failed to start game detection IPC client.");
				return false;
			}

			bStarted = true;
		}
		catch (Exception exception)
		{
			QEDebug.Log.Error($"[GameDetection] start ipc failed. {exception}");
			return false;
		}
		finally
		{
			// The client is published only if it started and Dispose has not run in the meantime.
			// A client that started after Dispose is stopped here instead. On failure nothing is
			// published, and clearing m_bStarting lets a later Start retry.
			bool bStopClient = false;
			lock (m_StateLock)
			{
				m_bStarting = false;
				if (bStarted && !m_bDisposed)
					m_pIPCClient = pIPCClient;
				else
					bStopClient = bStarted;
			}

			if (bStopClient)
			{
				pIPCClient?.Stop();
			}
			else if (bStarted)
			{
				// The drive watcher is a WinRT device watcher, as the Xbox detector needs Windows 10.
				if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 10240))
					m_StorageLocationMonitor.Start();
				else
					QEDebug.Log.Warning("[GameDetection] Skipping drive watcher: requires Windows 10.");
				QEDebug.Log.Info("[GameDetection] IPC client started.");
			}
		}

		return bStarted;
	}

	public void Stop()
	{
		GameDetectionControlClientIPC? pIPCClient;
		lock (m_StateLock)
		{
			pIPCClient = m_pIPCClient;
			// Does nothing when not connected. The enable flags keep their values.
			if (pIPCClient == null)
				return;

			QEDebug.Log.Info("[GameDetection] IPC client stopped.");
			m_pIPCClient = null;
		}

		m_StorageLocationMonitor.Stop();
		pIPCClient.Stop();
	}

	internal static bool IsGamePathAvailable(string gamePath)
	{
		return GameDetectorStrategyCommon.IsGamePathAvailable(gamePath);
	}

	public void SetOverlayWindowEnabledChanged(Action<bool> onChanged)
	{
		bool? overlayWindowEnabled;
		lock (m_StateLock)
		{
			QEDebug.QE.Verify(!m_bDisposed);
			m_OnOverlayWindowEnabledChanged = onChanged;
			overlayWindowEnabled = m_bOverlayWindowEnabled;
		}

		// A late subscriber is called at once with the current window state, if one is known.
		if (overlayWindowEnabled.HasValue && onChanged != null)
			onChanged(overlayWindowEnabled.Value);
	}

	private void OnEnableOverlayChanged(in byte value)
	{
		Action<bool>? pOnChanged = null;
		bool overlayWindowEnabled = false;

		lock (m_StateLock)
		{
			// The raw flag is always stored. The subscriber is called outside the lock, and only
			// when the window state actually changes.
			m_bOverlayEnabled = value != 0;
			if (!TryUpdateOverlayWindowEnabledState(out overlayWindowEnabled))
				return;

			pOnChanged = m_OnOverlayWindowEnabledChanged;
		}

		pOnChanged?.Invoke(overlayWindowEnabled);
	}

	/// <summary>
	/// Must be called with m_StateLock held. Returns false when no overlay flag has arrived yet, or
	/// when the window state already equals it. Example: with the window state true, a new flag of
	/// 0 stores false and returns true.
	/// </summary>
	private bool TryUpdateOverlayWindowEnabledState(out bool overlayWindowEnabled)
	{
		overlayWindowEnabled = false;
		if (!m_bOverlayEnabled.HasValue)
			return false;

		overlayWindowEnabled = m_bOverlayEnabled.Value;
		if (m_bOverlayWindowEnabled.HasValue && m_bOverlayWindowEnabled.Value == overlayWindowEnabled)
			return false;

		m_bOverlayWindowEnabled = overlayWindowEnabled;
		return true;
	}

	internal static string NormalizeGamePath(string gamePath)
	{
		// Null or whitespace becomes empty, which callers treat as "no path".
		if (string.IsNullOrWhiteSpace(gamePath))
			return string.Empty;

		string trimmedPath = gamePath.Trim();
		try
		{
			// For example, "C:\Games\Foo\ " trims to "C:\Games\Foo\" and becomes "C:\Games\Foo". A
			// drive root such as C:\ becomes C:. If GetFullPath throws, the trimmed input is used
			// with its trailing separators removed.
			return Path.GetFullPath(trimmedPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
		}
		catch
		{
			return trimmedPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
		}
	}

	private static CloudDetectRuleSnapshot ResolveCloudSnapshotOrDefault(string rawJson, out string reason)
	{
		// An empty or unparsable payload falls back to the default snapshot and sets reason for
		// the warning. An empty reason means the payload parsed.
		if (string.IsNullOrWhiteSpace(rawJson))
		{
			reason = "empty payload";
			return CloudConfigParser.CreateDefaultSnapshot();
		}

		CloudDetectRuleSnapshot? pParsed = CloudConfigParser.TryParse(rawJson);
		if (pParsed != null)
		{
			reason = string.Empty;
			return pParsed;
		}

		reason = "parse failed";
		return CloudConfigParser.CreateDefaultSnapshot();
	}

	private void OnCloudControlConfigChanged(in STRING value)
	{
		// A null name becomes empty, which resolves to the default snapshot.
		string rawJson = value.Name ?? string.Empty;

		SendCommandMessage(ct =>
		{
			HandleCloudControlConfigChangedCommand(rawJson, ct);
		});
	}

	private void HandleCloudControlConfigChangedCommand(string rawJson, CancellationToken ct)
	{
		CloudDetectRuleSnapshot pSnapshot = ResolveCloudSnapshotOrDefault(rawJson, out string reason);
		if (!string.IsNullOrEmpty(reason))
			QEDebug.Log.Warning($"[GameDetection] CloudConfig: {reason}, applying default snapshot. version={pSnapshot.ConfigVersion}.");

		CloudDetectRuleSnapshot? pPrevious = m_pCloudDetectRuleSnapshot;
		// When the new snapshot equals the previous one, dispatching is skipped entirely, so
		// detectors are not re-applied or restarted.
		if (pPrevious != null && pPrevious.Equals(pSnapshot))
		{
			QEDebug.Log.Info($"[GameDetection] CloudConfig: snapshot unchanged. version={pSnapshot.ConfigVersion}.");
			return;
		}
		m_pCloudDetectRuleSnapshot = pSnapshot;

		QEDebug.Log.Info($"[GameDetection] CloudConfig: applying snapshot. version={pSnapshot.ConfigVersion}, platforms={pSnapshot.Platforms.Count}, presets={pSnapshot.GamePresets.Count}.");

		ApplyCloudDetectRuleSnapshot(pSnapshot, pPrevious);
	}

	private void ApplyCloudDetectRuleSnapshot(CloudDetectRuleSnapshot snapshot, CloudDetectRuleSnapshot? previous)
	{
		bool globallyEnabled;
		lock (m_StateLock)
		{
			// An enable state that has not been reported yet counts as disabled for the
			// dispatcher.
			globallyEnabled = m_bDetectorEnabled ?? false;
		}

		// Every platform name is dispatched. A platform without a built detector, such as Xbox on
		// older Windows, returns early in DispatchToStrategy.
		DispatchToStrategy(DetectorNames.STEAM, snapshot, previous, globallyEnabled);
		DispatchToStrategy(DetectorNames.EPIC, snapshot, previous, globallyEnabled);
		DispatchToStrategy(DetectorNames.XBOX, snapshot, previous, globallyEnabled);
		DispatchToStrategy(DetectorNames.CUSTOM, snapshot, previous, globallyEnabled);
	}

	private GDDetector? GetDetector(string platform)
	{
		if (string.IsNullOrWhiteSpace(platform))
			return null;

		// This is a linear ordinal scan, the same comparison the dictionary uses. An unknown name
		// is logged and gives null.
		foreach (KeyValuePair<string, GDDetector> item in m_Detectors)
		{
			if (string.Equals(item.Key, platform, StringComparison.Ordinal))
				return item.Value;
		}

		QEDebug.Log.Warning($"[GameDetection] Unsupported platform: {platform}.");
		return null;
	}

	private void OnStorageLocationsChanged()
	{
		SendCommandMessage(HandleStorageLocationsChangedCommand);
	}

	private void HandleStorageLocationsChangedCommand(CancellationToken ct)
	{
		// A command that is already cancelled returns without touching any detector.
		if (ct.IsCancellationRequested)
			return;

		foreach (GDDetector oDetector in m_Detectors.Values)
		{
			ct.ThrowIfCancellationRequested();
			oDetector.RefreshGamePathAvailability();
		}
	}

	private IReadOnlyDictionary<string, GDDetector> BuildDetectors()
	{
		Dictionary<string, GDDetector> pBuiltDetectors = new(StringComparer.Ordinal);

		try
		{
			// Xbox is skipped below Windows 10 build 14393, so the dictionary can hold three
			// entries. Every lookup must cope with a missing Xbox key.
			foreach (string pPlatform in s_SupportedPlatform)
			{
				if (string.Equals(pPlatform, DetectorNames.XBOX, StringComparison.Ordinal) && !OperatingSystem.IsWindowsVersionAtLeast(10, 0, 14393))
				{
					QEDebug.Log.Warning("[GameDetection] Skipping Xbox detector: requires Windows 10.0.14393.0 or later.");
					continue;
				}

				pBuiltDetectors[pPlatform] = BuildDetector(pPlatform);
			}

			return pBuiltDetectors;
		}
		catch
		{
			// If one detector fails to build, those already built are disposed before the
			// exception is rethrown.
			foreach (GDDetector oBuiltDetector in pBuiltDetectors.Values)
				oBuiltDetector.Dispose();
			throw;
		}

		GDDetector BuildDetector(string pPlatform)
		{
			switch (pPlatform)
			{
				case DetectorNames.STEAM:
				{
					// Steam uses the FOLDER collection type and the rest use FILE. This decides
					// focus matching: FILE subscriptions match only an exact path.
					return new GDDetector(pOnStateChanged => new SteamStrategy(pOnStateChanged), SendDetectorEvent, COLLECTION_TYPE.FOLDER, PostToDetectorCommandThread);
				}
				case DetectorNames.EPIC:
				{
					return new GDDetector(pOnStateChanged => new EpicStrategy(pOnStateChanged), SendDetectorEvent, COLLECTION_TYPE.FILE, PostToDetectorCommandThread);
				}
				case DetectorNames.XBOX:
				{
					return new GDDetector(pOnStateChanged => new XboxStrategy(pOnStateChanged), SendDetectorEvent, COLLECTION_TYPE.FILE, PostToDetectorCommandThread);
				}
				case DetectorNames.CUSTOM:
				{
					return new GDDetector(pOnStateChanged => new CustomStrategy(pOnStateChanged), SendDetectorEvent, COLLECTION_TYPE.FILE, PostToDetectorCommandThread);
				}
				default:
				{
					throw new NotSupportedException("Unsupported platform: " + pPlatform);
				}
			}
		}
	}

	/// <summary>
	/// Handed to each detector so that its work runs as a command under the same drop rules as IPC
	/// commands.
	/// </summary>
	private void PostToDetectorCommandThread(Action action)
	{
		QEDebug.QE.Verify(action != null);

		SendCommandMessage(pCancellationToken =>
		{
			action();
		});
	}

	void IWindowFocusMonitorBinding.RegisterFocusSubscription(in FOCUS_SUBSCRIBE_INFO subscription)
	{
		RegisterFocusSubscription(in subscription);
	}

	void IWindowFocusMonitorBinding.UnregisterFocusSubscription(in FOCUS_SUBSCRIBE_INFO subscription)
	{
		UnregisterFocusSubscription(in subscription);
	}

	/// <summary>
	/// Detectors are built in this order. Only these four names are handled by BuildDetector.
	/// </summary>
	private static readonly string[] s_SupportedPlatform = [DetectorNames.STEAM, DetectorNames.EPIC, DetectorNames.XBOX, DetectorNames.CUSTOM];

	private static class DetectorNames
	{
		public const string STEAM = "Steam";
		public const string EPIC = "Epic";
		public const string XBOX = "Xbox";
		public const string CUSTOM = "Custom";
	}
}
