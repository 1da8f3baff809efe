using System.Runtime.InteropServices;
using QEDebug;

namespace QEService.Platform.Windows
{
    /// <summary>
    /// Watches the audio endpoint keys of one kind (render or capture) and tells the monitor of each change.
    /// </summary>
    internal class RegistryWatcher
    {
        private static readonly IntPtr HKEY_LOCAL_MACHINE = unchecked((IntPtr)(int)0x80000002);
        private const int KEY_NOTIFY = 0x0010;
        private const int KEY_WOW64_64KEY = 0x0100;
        private const int REG_NOTIFY_CHANGE_NAME = 0x1;
        private const int REG_NOTIFY_CHANGE_LAST_SET = 0x4;
        private const int ERROR_SUCCESS = 0;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyExW(IntPtr hKey, string subKey, int options, int samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(IntPtr hKey, int bWatchSubtree, int dwNotifyFilter, IntPtr hEvent, int fAsynchronous);

        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);

        private readonly AudioType m_Type;
        private readonly AudioEffectMonitor m_Monitor;
        private readonly AutoResetEvent m_ChangedEvent = new AutoResetEvent(false);
        private readonly AutoResetEvent m_StopEvent = new AutoResetEvent(false);
        private IntPtr m_hKey = IntPtr.Zero;
        private Thread? m_pThread;

        public RegistryWatcher(AudioType type, AudioEffectMonitor monitor)
        {
            m_Type = type;
            m_Monitor = monitor;
        }

        public bool Start()
        {
            QE.Verify(m_pThread == null);

            string sKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\MMDevices\\Audio\\" + (m_Type == AudioType.RENDER ? "Render" : "Capture");
            if (RegOpenKeyExW(HKEY_LOCAL_MACHINE, sKey, 0, KEY_NOTIFY | KEY_WOW64_64KEY, out m_hKey) != ERROR_SUCCESS)
            {
                Log.Error("Open Key [" + sKey + "] for watching fail.");
                m_hKey = IntPtr.Zero;
                return false;
            }

            if (!Notify())
            {
                RegCloseKey(m_hKey);
                m_hKey = IntPtr.Zero;
                return false;
            }

            m_pThread = new Thread(WatchExec);
            m_pThread.Start();
            return true;
        }

        public void Stop()
        {
            if (m_pThread == null)
            {
                return;
            }

            m_StopEvent.Set();
            m_pThread.Join();
            m_pThread = null;

            RegCloseKey(m_hKey);
            m_hKey = IntPtr.Zero;
        }

        private bool Notify()
        {
            int result = RegNotifyChangeKeyValue(m_hKey, 1, REG_NOTIFY_CHANGE_NAME | REG_NOTIFY_CHANGE_LAST_SET,
                m_ChangedEvent.SafeWaitHandle.DangerousGetHandle(), 1);
            if (result != ERROR_SUCCESS)
            {
                Log.Error($"Watch registry of {m_Type} fail: {result}");
                return false;
            }

            return true;
        }

        private void WatchExec()
        {
            WaitHandle[] waitHandles = new WaitHandle[] { m_ChangedEvent, m_StopEvent };
            while (WaitHandle.WaitAny(waitHandles) == 0)
            {
                m_Monitor.OnRegistryChanged(m_Type);
                if (!Notify())
                {
                    break;
                }
            }
        }
    }
}
