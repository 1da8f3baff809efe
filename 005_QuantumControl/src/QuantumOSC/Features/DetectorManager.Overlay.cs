/*
 * Holds the single pair of show and hide callbacks that the overlay commands invoke. Subscribing
 * requires both delegates and no current subscriber. Unsubscribing clears the pair.
 */
using QECommon;
using QECommon.Feature;

namespace QuantumOSC.Features;

public sealed partial class DetectorManager
{
	public GameDetectionOverlay? Overlay { get; set; }

	public void SubscribeOverlayVisibility(in GAME_DETECTION_OVERLAY_CALLBACKS callbacks)
	{
		QEDebug.QE.Verify(callbacks.OnShowOverlay != null);
		QEDebug.QE.Verify(callbacks.OnHideOverlay != null);

		lock (m_OverlayCallbacksLock)
		{
			QEDebug.QE.Verify(m_pGameDetectionOverlayCallbacks == null);
			m_pGameDetectionOverlayCallbacks = callbacks;
		}
	}

	public void UnsubscribeOverlayVisibility()
	{
		lock (m_OverlayCallbacksLock)
		{
			m_pGameDetectionOverlayCallbacks = null;
		}
	}
}
