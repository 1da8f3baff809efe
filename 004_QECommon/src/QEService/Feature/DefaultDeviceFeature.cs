using QEAD;
using QEDebug;

namespace QEService.Feature
{
    /// <summary>
    /// Makes one audio device the system's default device of a role while it is started.
    /// </summary>
    public class DefaultDeviceFeature
    {
        private readonly AudioDevice m_AudioDevice = new AudioDevice();

        public bool Start(string audioDeviceID, QEDefaultDeviceType type)
        {
            QE.Verify(!m_AudioDevice.IsOpened);
            if (!m_AudioDevice.Open(audioDeviceID))
            {
                Log.Error($"Open audio device {audioDeviceID} failed.");
                return false;
            }

            if (!m_AudioDevice.SetAsDefaultDevice(type))
            {
                Log.Error($"Set audio device {audioDeviceID} as default {type} failed.");
                m_AudioDevice.Close();
                return false;
            }

            return true;
        }

        public void Stop()
        {
            m_AudioDevice.Close();
        }

        public bool IsStarted()
        {
            return m_AudioDevice.IsOpened;
        }
    }
}
