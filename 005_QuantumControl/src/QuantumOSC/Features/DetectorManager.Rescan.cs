/*
 * Runs one rescan round across all detectors and sends a single acknowledgement once every
 * detector has reported finishing. A round is tracked by its set of pending detector names and an
 * id. A request that arrives while a round is pending is ignored, and completions from an older
 * round are discarded by comparing ids.
 */
using QECommon;
using QECommon.Feature;

namespace QuantumOSC.Features;

public sealed partial class DetectorManager
{
	internal sealed class RescanRequestCoordinator
	{
		public RescanRequestCoordinator(IReadOnlyDictionary<string, GDDetector> detectors, Action<GameDetectionEvent, CancellationToken> pSendDetectorEvent)
		{
			QEDebug.QE.Verify(detectors != null);
			QEDebug.QE.Verify(pSendDetectorEvent != null);

			m_Detectors = detectors;
			m_SendDetectorEvent = pSendDetectorEvent;
		}

		public void RequestRescan(CancellationToken ct)
		{
			ct.ThrowIfCancellationRequested();

			int rescanId = 0;
			bool hasNoDetector = false;
			lock (m_StateLock)
			{
				// With no detectors the acknowledgement is sent at once, so the requester is not
				// left waiting.
				if (m_Detectors.Count == 0)
				{
					hasNoDetector = true;
				}
				else
				{
					if (m_pPendingDetectorNames != null)
						return;

					HashSet<string> pendingDetectorNames = new();
					foreach (string detectorName in m_Detectors.Keys)
						pendingDetectorNames.Add(detectorName);

					m_pPendingDetectorNames = pendingDetectorNames;
					// The id is allowed to wrap from int.MaxValue to int.MinValue. Only equality
					// with the current id matters.
					unchecked
					{
						m_CurrentRescanId++;
					}
					rescanId = m_CurrentRescanId;
				}
			}

			if (hasNoDetector)
			{
				SendRescanAck();
				return;
			}

			// The detectors are started outside the lock.
			StartRescan(rescanId);
		}

		private void StartRescan(int rescanId)
		{
			foreach (KeyValuePair<string, GDDetector> pairDetector in m_Detectors)
			{
				string detectorName = pairDetector.Key;
				try
				{
					pairDetector.Value.Rescan(CancellationToken.None, () =>
					{
						OnDetectorFinished(rescanId, detectorName);
					});
				}
				catch (Exception exception)
				{
					QEDebug.Log.Error($"[GameDetection] Rescan request failed for {detectorName}. {exception}");
					// A detector that throws is counted as finished, so its failure cannot hold
					// the round open.
					OnDetectorFinished(rescanId, detectorName);
				}
			}
		}

		private void OnDetectorFinished(int rescanId, string detectorName)
		{
			bool bSendAck = false;
			lock (m_StateLock)
			{
				if (m_pPendingDetectorNames == null || m_CurrentRescanId != rescanId)
					return;

				// A second completion from the same detector finds nothing to remove and is
				// ignored.
				if (!m_pPendingDetectorNames.Remove(detectorName))
					return;

				if (m_pPendingDetectorNames.Count == 0)
				{
					m_pPendingDetectorNames = null;
					bSendAck = true;
				}
			}

			if (bSendAck)
				SendRescanAck();
		}

		private void SendRescanAck()
		{
			m_SendDetectorEvent(new RescanAckGameDetectionEvent(), CancellationToken.None);
		}

		private readonly IReadOnlyDictionary<string, GDDetector> m_Detectors;
		private readonly object m_StateLock = new();
		private readonly Action<GameDetectionEvent, CancellationToken> m_SendDetectorEvent;
		private HashSet<string>? m_pPendingDetectorNames;
		private int m_CurrentRescanId;
	}
}
