/*
 * Announces detector start and stop by passing 1 or 0 to the registered OnDetectorEnabledChanged
 * callback, and logs each transition. Its only state is the stored callbacks, which Unregister
 * resets to their default value.
 */
using System.Collections.Concurrent;
using System.Text.Json;

namespace QEService.Feature
{
    internal class GameDetectionDetectorController
    {
        private GameDetectionDetectorControllerCallbacks m_Callbacks;

        public virtual void Register(in GameDetectionDetectorControllerCallbacks callbacks)
        {
            m_Callbacks = callbacks;
        }

        public virtual void Unregister()
        {
            m_Callbacks = default;
        }

        public virtual void Start()
        {
            byte enabled = 1;
            m_Callbacks.OnDetectorEnabledChanged?.Invoke(in enabled);
            QEDebug.Log.Info("[GameDetection] Detector runtime started.");
        }

        public virtual void Stop()
        {
            byte enabled = 0;
            m_Callbacks.OnDetectorEnabledChanged?.Invoke(in enabled);
            QEDebug.Log.Info("[GameDetection] Detector runtime stopped.");
        }
    }
}
