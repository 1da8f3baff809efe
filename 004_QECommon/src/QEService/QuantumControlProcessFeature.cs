using QEDebug;
using QEMISC;

namespace QEService
{
    /// <summary>
    /// Starts the control overlay program in the user's session when the service starts, and again when the PC wakes up.
    /// </summary>
    public class QuantumControlProcessFeature
    {
        private const string PROCESS_NAME = "QuantumControl";

        private IServicePowerEventListener? m_pListener;

        public bool Start(IServicePowerEventListener listener)
        {
            if (m_pListener != null)
            {
                Log.Error("QuantumControlProcessFeature is already started.");
                return false;
            }

            m_pListener = listener;
            m_pListener.Register(OnPowerStateChanged);
            Launch();
            return true;
        }

        public void Stop()
        {
            m_pListener?.Unregister(OnPowerStateChanged);
            m_pListener = null;
        }

        private void OnPowerStateChanged(QEPowerState state)
        {
            if (state == QEPowerState.POWER_WEAKUP)
            {
                Launch();
            }
        }

        private static void Launch()
        {
            if (!OSCProcess.Launch(PROCESS_NAME))
            {
                Log.Warning($"Launch {PROCESS_NAME} failed.");
            }
        }
    }
}
