/*
 * Moves detector events onto the event message owner and forwards them to the control client over
 * IPC. It also starts and stops the message processor that both the command owner and the event
 * owner post to. SendDetectorEvent drops an event once the manager is disposed, or once the event
 * token source is null or cancelled, so events raised during shutdown are never queued.
 * StartEventProcessor must succeed before anything can be sent, and StopEventProcessor undoes it.
 */
using QECommon;
using QECommon.Feature;

namespace QuantumOSC.Features;

public sealed partial class DetectorManager
{
	public void SendDetectorEvent(GameDetectionEvent gameDetectionEvent, CancellationToken ct)
	{
		QEDebug.QE.Verify(gameDetectionEvent != null);

		// Disposal is checked under the state lock and the event token under its own lock, one
		// after the other.
		lock (m_StateLock)
		{
			if (m_bDisposed)
				return;
		}

		lock (m_EventThreadStateLock)
		{
			if (m_pEventCancellationTokenSource == null || m_pEventCancellationTokenSource.IsCancellationRequested)
				return;
		}

		// The caller's token is checked only after both gates, so a stopped manager returns
		// silently even when given a cancelled token.
		ct.ThrowIfCancellationRequested();

		m_EventMessageOwner.AsyncExecute(() =>
		{
			HandleEvent(gameDetectionEvent);
		});
	}

	private void HandleEvent(GameDetectionEvent gameDetectionEvent)
	{
		QEDebug.QE.Verify(gameDetectionEvent != null);

		switch (gameDetectionEvent)
		{
			case RescanAckGameDetectionEvent:
			{
				// The client field is read once into a local, so a concurrent Stop or Dispose that
				// nulls it cannot fail between the check and the call.
				GameDetectionControlClientIPC? pIPCClient = m_pIPCClient;
				if (pIPCClient == null)
					return;

				pIPCClient.NotifyRescanGameInfoListManageAck();
				break;
			}
			case UninstalledGameDetectionEvent uninstalledEvent:
			{
				QEDebug.Log.Info($" <= [GameDetection] {uninstalledEvent.Platform} game uninstalled: {uninstalledEvent.GamePath}");

				GameDetectionControlClientIPC? pIPCClient = m_pIPCClient;
				if (pIPCClient == null)
					return;

				pIPCClient.NotifyUninstalledGame(uninstalledEvent.GamePath);
				break;
			}
			case InstalledGameInfoDetectionEvent installedGameInfoEvent:
			{
				QEDebug.Log.Info($" <= [GameDetection] {installedGameInfoEvent.GameInfo.GamePlatform} game installed: {installedGameInfoEvent.GameInfo.Path}");

				GameDetectionControlClientIPC? pIPCClient = m_pIPCClient;
				if (pIPCClient == null)
					return;

				GAME_INFO pGameInfo = installedGameInfoEvent.GameInfo;
				pIPCClient.NotifyAddGameInfo(in pGameInfo);
				break;
			}
			// This event carries only a path, so a GAME_INFO is built from it. The name is the
			// last path segment, so C:\Games\Foo gives Foo, and the creation time is the current
			// time in Unix milliseconds.
			case InstalledGameDetectionEvent installedEvent:
			{
				GAME_INFO pGameInfo = new()
				{
					Name = Path.GetFileName(installedEvent.GamePath),
					Path = installedEvent.GamePath,
					GamePlatform = installedEvent.Platform,
					Uninstalled = false,
					Removed = false,
					CreateTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
				};

				QEDebug.Log.Info($" <= [GameDetection] {pGameInfo.GamePlatform} game installed: {pGameInfo.Path}");

				GameDetectionControlClientIPC? pIPCClient = m_pIPCClient;
				if (pIPCClient == null)
					return;

				pIPCClient.NotifyAddGameInfo(in pGameInfo);
				break;
			}
			default:
				QEDebug.Log.Warning($"[GameDetection] Unknown game detection event type: {gameDetectionEvent.GetType().Name}");
				break;
		}
	}

	private bool StartEventProcessor(CancellationToken stoppingToken)
	{
		lock (m_EventThreadStateLock)
		{
			// Returns true when the processor is already running, so repeated starts are harmless.
			if (m_pEventCancellationTokenSource != null)
				return true;

			CancellationTokenSource? pEventCancellationTokenSource = null;
			bool bOwnerEnabled = false;

			try
			{
				// The source is linked to the stopping token, so cancelling the dispose source
				// also cancels every token handed to queued commands.
				pEventCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
				m_CommandMessageOwner.EnableOwner();
				m_EventMessageOwner.EnableOwner();
				bOwnerEnabled = true;

				// The owners are enabled before the processor starts. If the start fails they are
				// disabled again and the linked source is disposed, which leaves the field null.
				if (!m_EventMessageProcessor.Start())
				{
					m_CommandMessageOwner.DisableOwner();
					m_EventMessageOwner.DisableOwner();
					pEventCancellationTokenSource.Dispose();
					QEDebug.Log.Error("[GameDetection] Failed to start detector event message processor.");
					return false;
				}

				// The field is set only after every step has succeeded. A non-null field is what
				// the send methods read as "running".
				m_pEventCancellationTokenSource = pEventCancellationTokenSource;
				return true;
			}
			catch (Exception exception)
			{
				if (bOwnerEnabled)
				{
					m_CommandMessageOwner.DisableOwner();
					m_EventMessageOwner.DisableOwner();
				}
				pEventCancellationTokenSource?.Dispose();
				QEDebug.Log.Error($"GameDetection.Event start failed. {exception}");
				return false;
			}
		}
	}

	private void StopEventProcessor(CancellationToken ct)
	{
		CancellationTokenSource? pEventCancellationTokenSource;
		lock (m_EventThreadStateLock)
		{
			pEventCancellationTokenSource = m_pEventCancellationTokenSource;
			if (pEventCancellationTokenSource == null)
				return;
			// The field is cleared under the lock before teardown begins, so new sends see null
			// and stop queueing while the processor shuts down.
			m_pEventCancellationTokenSource = null;
		}

		try
		{
			// The token is cancelled first so queued commands can observe it. Then the processor
			// stops, and both owners are disabled last.
			pEventCancellationTokenSource.Cancel();
			m_EventMessageProcessor.Stop();
			m_CommandMessageOwner.DisableOwner();
			m_EventMessageOwner.DisableOwner();
		}
		catch (OperationCanceledException) when (ct.IsCancellationRequested)
		{ }
		catch (Exception exception)
		{
			QEDebug.Log.Error($"GameDetection.Event stop failed. {exception}");
		}
		finally
		{
			// The source is disposed whatever happened during teardown.
			pEventCancellationTokenSource.Dispose();
		}
	}
}
