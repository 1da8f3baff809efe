/*
 * Gates overlay show requests: a show is forwarded only while both the configured visibility and
 * the runtime-enabled flag are true, and both start out true. Clearing either flag hides the
 * overlay at once; setting it again does not show the overlay, which waits for the next
 * ShowOverlayUI call.
 */
using QECommon;

namespace QEService.Feature
{
    internal class GameDetectionOverlayUIController
    {
        public virtual void Register(in GameDetectionOverlayUIControllerCallbacks callbacks)
        {
            m_Callbacks = callbacks;
        }

        public virtual void Unregister()
        {
            m_Callbacks = default;
        }

        public virtual void ShowOverlayUI(in GAME_DETECTION_OVERLAY_INFO value)
        {
            // A show request made while the gate is closed is dropped, not deferred.
            if (!CanShowOverlayUI())
            {
                return;
            }

            m_Callbacks.OnShowOverlayUI?.Invoke(value);
        }

        public virtual void HideOverlayUI()
        {
            // Hiding is not gated, and nothing happens if no callback is registered.
            m_Callbacks.OnHideOverlayUI?.Invoke();
        }

        public virtual void SyncOverlayVisibility(in byte value)
        {
            m_bConfiguredVisible = BYTE.Convert(value);
            if (!CanShowOverlayUI())
            {
                HideOverlayUI();
            }
        }

        public virtual void SyncRuntimeEnabled(in byte value)
        {
            m_bRuntimeEnabled = BYTE.Convert(value);
            if (!CanShowOverlayUI())
            {
                HideOverlayUI();
            }
        }

        private bool CanShowOverlayUI() => m_bConfiguredVisible && m_bRuntimeEnabled;

        private bool m_bConfiguredVisible = true;
        private bool m_bRuntimeEnabled = true;
        private GameDetectionOverlayUIControllerCallbacks m_Callbacks;
    }
}
