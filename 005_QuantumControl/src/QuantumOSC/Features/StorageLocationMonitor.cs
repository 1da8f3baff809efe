using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Windows.Devices.Enumeration;

namespace QuantumOSC.Features
{
	internal sealed class StorageLocationMonitor : IDisposable
	{
		private const int WINDOWS_PENDING_RECHECK_LIMIT = 3;

		private readonly Action m_OnLocationsChanged;
		private readonly TimeSpan m_Interval;
		private readonly Func<HashSet<string>> m_CaptureLocationSnapshot;
		// m_Lock protects lifecycle state. It can be held while asking Windows
		// to start or stop the DeviceWatcher, and it is never held while waiting
		// for callbacks to drain.
		private readonly object m_Lock = new object();
		private Timer? m_pTimer;
		private DeviceWatcher? m_pDeviceWatcher;
		private int m_PendingRecheckCount;
		// Stop() invalidates work from older Start() runs. Callback and timer
		// threads carry the run id they entered with, then re-check it before
		// invoking app code or rescheduling another Windows witness check.
		private int m_RunId;
		// Stop() is also a completion barrier: after it returns, no callback from
		// this monitor instance may still be running.
		private int m_ActiveCallbackCount;
		private ManualResetEventSlim? m_CallbackDrainEvent = new ManualResetEventSlim(initialState: true);
		private HashSet<string> m_LocationSnapshot = new HashSet<string>(GetGamePathComparer());

		// interval: wait time before the scheduled Windows.Devices.Enumeration
		// recheck. Each callback tries a direct snapshot/notification first; p-timer is only
		// a fallback witness for cases where the direct callback/snapshot result
		// is deferred or incomplete.
		// Runtime default is 1 second.
		public StorageLocationMonitor(
			Action onLocationsChanged,
			TimeSpan? interval = null)
			: this(
				onLocationsChanged,
				interval,
				CaptureLocationSnapshot)
		{
		}

		internal StorageLocationMonitor(
			Action onLocationsChanged,
			TimeSpan? interval,
			Func<HashSet<string>> captureLocationSnapshot)
		{
			m_OnLocationsChanged = onLocationsChanged ?? throw new ArgumentNullException(nameof(onLocationsChanged));
			m_Interval = interval ?? TimeSpan.FromSeconds(1);
			m_CaptureLocationSnapshot = captureLocationSnapshot ?? throw new ArgumentNullException(nameof(captureLocationSnapshot));
		}

		public void Start()
		{
			lock (m_Lock)
			{
				if (IsMonitorActiveUnsafe())
				{
					return;
				}

				m_LocationSnapshot = m_CaptureLocationSnapshot();
				m_RunId++;
				m_PendingRecheckCount = 0;

				m_pDeviceWatcher = CreateDeviceWatcher();
				RegisterDeviceWatcherEvents(m_pDeviceWatcher);
				m_pDeviceWatcher.Start();
			}
		}

		public void Stop()
		{
			Timer? timer;
			DeviceWatcher? deviceWatcher;
			lock (m_Lock)
			{
				timer = m_pTimer;
				m_pTimer = null;

				deviceWatcher = m_pDeviceWatcher;
				m_pDeviceWatcher = null;
				m_PendingRecheckCount = 0;
				// Invalidate callbacks that are still running after Stop. The
				// DeviceWatcher is removed first so no new callback starts,
				// then any callback that did enter before Stop is waited for
				// below before returning.
				m_RunId++;
				m_LocationSnapshot.Clear();
			}

			// Detach our callback handlers, then stop the watcher.
			timer?.Dispose();
			if (deviceWatcher != null)
			{
				UnregisterDeviceWatcherEvents(deviceWatcher);
				DeviceWatcherStatus watcherStatus = deviceWatcher.Status;
				if (watcherStatus is DeviceWatcherStatus.Started or DeviceWatcherStatus.EnumerationCompleted)
				{
					deviceWatcher.Stop();
				}
			}

			// Required by design: after Stop returns, callbacks from this monitor
			// are finished. Never wait while holding m_Lock.
			m_CallbackDrainEvent?.Wait();
		}

		public void Dispose()
		{
			Stop();

			m_CallbackDrainEvent?.Dispose();
			m_CallbackDrainEvent = null;
		}

		private void OnTimerTick(object? state)
		{
			if (state is not int runId)
			{
				return;
			}

			ClearScheduledRecheckIfCurrentRun(runId);
			OnLocationsChanged(runId);
		}

		private void OnDeviceWatcherAdded(DeviceWatcher sender, DeviceInformation args)
		{
			NotifyLocationsChanged(sender);
		}

		private void OnDeviceWatcherRemoved(DeviceWatcher sender, DeviceInformationUpdate args)
		{
			NotifyLocationsChanged(sender);
		}

		private void OnDeviceWatcherUpdated(DeviceWatcher sender, DeviceInformationUpdate args)
		{
			NotifyLocationsChanged(sender);
		}

		private void NotifyLocationsChanged(DeviceWatcher sender)
		{
			int runId;
			lock (m_Lock)
			{
				// A sender can deliver one final callback after Stop detached it.
				if (!ReferenceEquals(m_pDeviceWatcher, sender))
				{
					return;
				}

				runId = m_RunId;
			}

			OnLocationsChanged(runId);
			ScheduleWindowsRecheck(runId);
		}

		// This is the one callback owner required for overlap-safe completion:
		// before touching app callbacks or timer scheduling, we register this
		// call as active and remember the run id. Stop() clears/disposes the
		// watcher and waits for active callbacks to drain before returning.
		private void OnLocationsChanged(int runId)
		{
			if (!TryEnterCallback(runId))
			{
				return;
			}

			// If this callback observes no snapshot change, it arms p-timer before
			// leaving so later enumeration changes can still reach this monitor.
			bool snapshotChanged = false;
			try
			{
				snapshotChanged = TryRefreshSnapshot(runId);
				if (!snapshotChanged || !IsRunActive(runId))
				{
					return;
				}

				m_OnLocationsChanged();
			}
			finally
			{
				ExitCallback();
				if (!snapshotChanged)
				{
					ScheduleNextWindowsRecheckIfNeeded(runId);
				}
			}
		}

		private bool TryRefreshSnapshot(int runId)
		{
			HashSet<string> locations = m_CaptureLocationSnapshot();
			// Refresh the snapshot under this instance's guard:
			// a different Start() run can capture after Stop() and win the race.
			lock (m_Lock)
			{
				if (!IsMonitorActiveUnsafe() ||
					m_RunId != runId ||
					m_LocationSnapshot.SetEquals(locations))
				{
					return false;
				}

				m_LocationSnapshot = locations;
				m_PendingRecheckCount = 0;
				return true;
			}
		}

		private bool TryEnterCallback(int runId)
		{
			lock (m_Lock)
			{
				if (!IsMonitorActiveUnsafe() || m_RunId != runId)
				{
					return false;
				}

				if (m_ActiveCallbackCount == 0)
				{
					m_CallbackDrainEvent!.Reset();
				}

				m_ActiveCallbackCount++;
				return true;
			}
		}

		private bool IsRunActive(int runId)
		{
			lock (m_Lock)
			{
				return IsMonitorActiveUnsafe() && m_RunId == runId;
			}
		}

		private bool IsMonitorActiveUnsafe()
		{
			return m_pDeviceWatcher != null;
		}

		private void ExitCallback()
		{
			lock (m_Lock)
			{
				m_ActiveCallbackCount--;
				if (m_ActiveCallbackCount == 0)
				{
					m_CallbackDrainEvent!.Set();
				}
			}
		}

		// Windows.Devices.Enumeration can report a change before the drive list
		// has settled. Every watcher callback therefore arms p-timer as a
		// witness check for the same delayed/incomplete enumeration result.
		private void ScheduleWindowsRecheck(int runId)
		{
			lock (m_Lock)
			{
				if (!IsMonitorActiveUnsafe() || m_RunId != runId)
				{
					return;
				}

				m_PendingRecheckCount = WINDOWS_PENDING_RECHECK_LIMIT;
				if (m_pTimer == null)
				{
					m_pTimer = new Timer(
						OnTimerTick,
						runId,
						m_Interval,
						Timeout.InfiniteTimeSpan);
				}
				else
				{
					m_pTimer.Change(m_Interval, Timeout.InfiniteTimeSpan);
				}
			}
		}

		// p-timer is a witness, not the normal watcher. Clear its pending state
		// only for the same still-running Start run.
		private void ClearScheduledRecheckIfCurrentRun(int runId)
		{
			lock (m_Lock)
			{
				if (m_RunId != runId || m_pTimer == null)
				{
					return;
				}

				m_pTimer.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
			}
		}

		// Called from a no-change callback. A changed callback can refresh the
		// snapshot and stop this loop. If enumeration still looks delayed,
		// p-timer may fire bounded checks until WINDOWS_PENDING_RECHECK_LIMIT
		// is exhausted.
		private void ScheduleNextWindowsRecheckIfNeeded(int runId)
		{
			lock (m_Lock)
			{
				if (!IsMonitorActiveUnsafe() || m_RunId != runId || m_pTimer == null)
				{
					return;
				}

				if (m_PendingRecheckCount <= 0)
				{
					return;
				}

				m_PendingRecheckCount--;
				m_pTimer.Change(m_Interval, Timeout.InfiniteTimeSpan);
			}
		}

		private static DeviceWatcher CreateDeviceWatcher()
		{
			// Device-interface GUID for disk drives:
			// GUID_DEVINTERFACE_DISK, {53f56307-b6bf-11d0-94f2-00a0c91efb8b}.
			string selector = "System.Devices.InterfaceClassGuid:=\"{53f56307-b6bf-11d0-94f2-00a0c91efb8b}\"";
			return DeviceInformation.CreateWatcher(
				selector,
				null,
				DeviceInformationKind.DeviceInterface);
		}

		private void RegisterDeviceWatcherEvents(DeviceWatcher pDeviceWatcher)
		{
			pDeviceWatcher.Added += OnDeviceWatcherAdded;
			pDeviceWatcher.Removed += OnDeviceWatcherRemoved;
			pDeviceWatcher.Updated += OnDeviceWatcherUpdated;
		}

		private void UnregisterDeviceWatcherEvents(DeviceWatcher pDeviceWatcher)
		{
			pDeviceWatcher.Added -= OnDeviceWatcherAdded;
			pDeviceWatcher.Removed -= OnDeviceWatcherRemoved;
			pDeviceWatcher.Updated -= OnDeviceWatcherUpdated;
		}

		private static HashSet<string> CaptureLocationSnapshot()
		{
			HashSet<string> set = new HashSet<string>(GetGamePathComparer());
			try
			{
				DriveInfo[] driveInfos = DriveInfo.GetDrives();
				for (int index = 0; index < driveInfos.Length; index++)
				{
					DriveInfo driveInfo = driveInfos[index];
					string path = DetectorManager.NormalizeGamePath(driveInfo.Name);

					if (!string.IsNullOrWhiteSpace(path))
					{
						set.Add(path);
					}
				}
			}
			catch (Exception ex)
			{
				QEDebug.Log.Warning($"[GameDetection] Failed to capture storage snapshot. {ex.Message}");
			}

			return set;
		}

		private static StringComparer GetGamePathComparer()
		{
			return OperatingSystem.IsWindows()
				? StringComparer.OrdinalIgnoreCase
				: StringComparer.Ordinal;
		}
	}
}
