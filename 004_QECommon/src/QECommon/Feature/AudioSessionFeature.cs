/*
 * Keeps an audio endpoint open on a background worker and can stream from it, with one class for
 * playback and one for recording. Start launches a thread that tries to open the device every
 * second until it succeeds or Stop is signaled. The worker then applies or reads back cached
 * volume, dB volume and mute. Next it starts a float-sample session in the device's default
 * format, with the same retry policy. The playback worker also restarts its session when the
 * device reports a format change. Both workers block until Stop, then end the session and close
 * the device. Volume and mute calls take a lock and either reach the open device or update cached
 * values applied at the next open.
 */
using System;
using System.Threading;
using QEAD;

namespace QECommon.Feature
{
    /// <summary>
    /// m_AudioDeviceLock guards the device and cached settings between the worker and public
    /// callers, while m_StopEvent and m_ChangeEvent drive the worker loop.
    /// </summary>
    internal class RenderSessionFeature
    {
        /// <summary>
        /// Must not be called again before Stop. With bCreateSession false the device is opened and
        /// held without starting playback.
        /// </summary>
        public bool Start(string devicePath, bool bCreateSession = true)
        {
            QEDebug.QE.Verify(m_pThread == null);
            QEDebug.QE.Verify(m_pSession == null);    
            m_DevicePath = devicePath;
            m_bCreateSession = bCreateSession;
            // Both events are manual-reset and stay signaled after an earlier Stop or format
            // change. They are cleared before the new thread waits on them, or the worker would
            // exit or restart at once.
            m_StopEvent.Reset();
            m_ChangeEvent.Reset();
            
            try
            {
                m_pThread = new Thread(StartThread);
                m_pThread.Start();
            }
            catch (System.Exception e)
            {
                QEDebug.Log.Error(" Start Thread failed. " + e);
                // The state is rolled back so IsStarted reports false and a later Start passes its
                // assertions.
                m_pThread = null;
                m_DevicePath = string.Empty;
                return false;
            }

            return true;
        }

        public void Stop()
        {
            // Blocks the caller until the worker has stopped the session and closed the device;
            // does nothing when not started.
            if (m_pThread != null)
            {
                m_StopEvent.Set();
                m_pThread.Join();
                m_pThread = null;
            }
        }
        
        public bool IsStarted()
        {
            return m_pThread != null;
        }

        public bool IsDeviceOpened()
        {
            lock (m_AudioDeviceLock)
            {
                return m_AudioDevice.IsOpened;
            }
        }
        
        private void StartThread()
        {
            QEDebug.QE.Verify(!m_AudioDevice.IsOpened);
            QEDebug.QE.Verify(m_pSession == null);

            while (true)
            {
                lock (m_AudioDeviceLock)
                {
                    // Cached settings take priority over the device. A value set while closed,
                    // marked by its flag, is pushed to the device; otherwise the device's current
                    // value is read into the cache. Example: SetMute(true) before the open leaves
                    // m_bMuteSet true, so the device is muted here.
                    if (m_AudioDevice.Open(m_DevicePath))
                    {
                        if (m_bVolumeSet)
                        {
                            m_AudioDevice.SetVolume(m_Volume);
                        }
                        else
                        {
                            m_AudioDevice.GetVolume(out m_Volume);
                        }

                        if (m_bMuteSet)
                        {
                            m_AudioDevice.SetMute(m_bMute);
                        }
                        else
                        {
                            m_AudioDevice.GetMute(out m_bMute);    
                        }

                        if (m_bVolumeDBSet)
                        {
                            m_AudioDevice.SetVolumeDB(m_VolumeDB);
                        }
                        else
                        {
                            m_AudioDevice.GetVolumeDB(out m_VolumeDB);    
                        }
                        
                        // Keeps m_bMute in step with mute changes the device reports while open.
                        m_AudioDevice.RegisterMuteNotification(OnMuteStatusChanged);
                        
                        break;
                    }
                    QEDebug.Log.Error("Try to Open " + m_DevicePath + " failed!");
                }

                // Waits up to RETRY_TIMEOUT (1000 ms) between attempts; a signaled stop event ends
                // the loop at once, leaving the device closed.
                if (m_StopEvent.WaitOne(RETRY_TIMEOUT))
                {
                    break;
                }
            }

            lock (m_AudioDeviceLock)
            {
                if (m_AudioDevice.IsOpened)
                {
                    m_AudioDevice.Refresh();
                }
            }

            // With no session requested or no open device, the worker goes straight to waiting. If
            // Stop was already signaled, WaitAny below returns 0 immediately.
            if (m_bCreateSession && m_AudioDevice.IsOpened)
            {
                // Registered before the first StartPlayback, so a format change during startup
                // sets m_ChangeEvent and is handled once the wait loop begins.
                m_AudioDevice.RegisterDeviceFormatChangedNotification(OnFormatChanged);
                while (true)
                {
                    if (m_AudioDevice.GetDefaultFormat(out AUDIO_DEVICE_FORMAT format))
                    {
                        // Channel count and sample rate follow the device's default format; only
                        // the sample type and BUFFER_DURATION are fixed.
                        m_pSession = m_AudioDevice.StartPlayback(m_DevicePath, QEAudioFormat.QEAF_FLOAT_LE, format.ChannelNum, format.SampleRate, BUFFER_DURATION);
                        if (m_pSession != null)
                        {
                            break;
                        }
                        QEDebug.Log.Error("Try to StartPlayback " + m_DevicePath + " failed!");
                    }
                    else
                    {
                        QEDebug.Log.Error("Try to GetDefaultFormat " + m_DevicePath + " failed!");
                    }

                    if (m_StopEvent.WaitOne(RETRY_TIMEOUT))
                    {
                        break;
                    }
                }
            }

            // WaitAny returns the index of the signaled handle: 0 for the stop event and 1 for the
            // change event. When both are set, stop wins, because WaitAny reports the lowest
            // index.
            WaitHandle[] handles = [m_StopEvent, m_ChangeEvent];
            while (true)
            {
                int result = WaitHandle.WaitAny(handles);
                if (0 == result)
                {
                    break;
                }
                if (1 == result)
                {
                    QEDebug.Log.Info("EVENT_CHANGE");
                    // The old session is stopped before the new format is read, and the restart
                    // retries as at startup. With no session, for example when bCreateSession is
                    // false, the change is only cleared.
                    if (m_pSession != null)
                    {
                        m_pSession.StopPlayback();
                        m_pSession = null;
                        
                        while (true)
                        {
                            if (m_AudioDevice.GetDefaultFormat(out AUDIO_DEVICE_FORMAT format))
                            {
                                m_pSession = m_AudioDevice.StartPlayback(m_DevicePath,
                                    QEAudioFormat.QEAF_FLOAT_LE, format.ChannelNum, format.SampleRate,
                                    BUFFER_DURATION);
                                if (m_pSession != null)
                                {
                                    break;
                                }
                                QEDebug.Log.Error("Try to StartPlayback " + m_DevicePath + " failed!");
                            }
                            else
                            {
                                QEDebug.Log.Error("Try to GetDefaultFormat " + m_DevicePath + " failed!");
                            }

                            if (m_StopEvent.WaitOne(RETRY_TIMEOUT))
                            {
                                break;
                            }
                        }
                    }

                    // Reset after handling because the event is manual-reset; left set, WaitAny
                    // would return 1 again without blocking.
                    m_ChangeEvent.Reset();
                }
            }

            // Teardown order: stop the session, drop the format and mute notifications, then close
            // the device under the lock.
            if (m_pSession != null)
            {
                m_pSession.StopPlayback();
                m_pSession = null;
            }

            if (m_bCreateSession && m_AudioDevice.IsOpened)
            {
                m_AudioDevice.UnregisterDeviceFormatChangedNotification(OnFormatChanged);
            }

            if (m_AudioDevice.IsOpened)
            {
                m_AudioDevice.UnregisterMuteNotification(OnMuteStatusChanged);
            }
            lock (m_AudioDeviceLock)
            {
                m_AudioDevice.Close();
            }
        }

        /// <summary>
        /// Updates the cache under the lock so it does not interleave with SetMute or the open
        /// sequence.
        /// </summary>
        private void OnMuteStatusChanged(bool data)
        {
            lock (m_AudioDeviceLock)
            {
                m_bMute = data;
            }
        }
        
        /// <summary>
        /// Only signals the worker, which rebuilds the session on its own thread.
        /// </summary>
        private void OnFormatChanged()
        {
            QEDebug.Log.Info("OnAudioFormatChanged");
            m_ChangeEvent.Set();
        }
        
        /// <summary>
        /// Reports 0 and false while the device is not open.
        /// </summary>
        public bool GetLevel(out float level)
        {
            lock (m_AudioDeviceLock)
            {
                if (m_AudioDevice.IsOpened)
                {
                    return m_AudioDevice.GetLevel(out level);
                }

                level = 0.0f;
                return false;
            }
        }

        /// <summary>
        /// When open, the cache is refreshed from the device, and a failed read returns false with
        /// whatever m_Volume holds afterwards. When closed, the last cached or set value comes back
        /// with true.
        /// </summary>
        public bool GetVolume(out float volume)
        {
            lock (m_AudioDeviceLock)
            {
                if (m_AudioDevice.IsOpened)
                {
                    if (false == m_AudioDevice.GetVolume(out m_Volume))
                    {
                        QEDebug.Log.Error("RenderSessionFeature GetVolume from AudioDevice failed!");
                        volume = m_Volume;
                        return false;
                    }
                }
                volume = m_Volume;
                return true;    
            }
        }
        
        /// <summary>
        /// While closed, the value is cached and flagged for the worker to apply at open, and true
        /// is returned. While open, the device result is returned.
        /// </summary>
        public bool SetVolume(float volume)
        {
            lock (m_AudioDeviceLock)
            {
                m_Volume = volume;
                if (m_AudioDevice.IsOpened)
                {
                    return m_AudioDevice.SetVolume(m_Volume);
                }
                m_bVolumeSet = true;
                return true;
            }
        }

        public bool GetVolumeDB(out float volume)
        {
            lock (m_AudioDeviceLock)
            {
                if (m_AudioDevice.IsOpened)
                {
                    if (false == m_AudioDevice.GetVolumeDB(out m_VolumeDB))
                    {
                        QEDebug.Log.Error("RenderSessionFeature GetVolumeDB from AudioDevice failed!");
                        volume = m_VolumeDB;
                        return false;
                    }
                }
                volume = m_VolumeDB;
                return true;    
            }
        }

        /// <summary>
        /// Flags the dB value whether or not the device is open, so every later open, including one
        /// after a new Start, pushes the cached value.
        /// </summary>
        public bool SetVolumeDB(float volume)
        {
            lock (m_AudioDeviceLock)
            {
                m_VolumeDB = volume;
                m_bVolumeDBSet = true;
                if (m_AudioDevice.IsOpened)
                {
                    return m_AudioDevice.SetVolumeDB(m_VolumeDB);
                }
                return true;
            }
        }

        /// <summary>
        /// Cached and flagged for the next open in either state, and sent to the device when it is
        /// open.
        /// </summary>
        public bool SetMute(bool bMute)
        {
            lock (m_AudioDeviceLock)
            {
                m_bMute = bMute;
                m_bMuteSet = true;
                if (m_AudioDevice.IsOpened)
                {
                    return m_AudioDevice.SetMute(m_bMute);
                }
                return true;
            }
        }
        
        /// <summary>
        /// Returns the state cached by SetMute, the open sequence or the mute notification, without
        /// querying the device.
        /// </summary>
        public bool GetMute()
        {
            return m_bMute;
        }

        /// <summary>
        /// False while the device is not open.
        /// </summary>
        public bool IsDefaultDevice()
        {
            lock (m_AudioDeviceLock)
            {
                if (m_AudioDevice.IsOpened)
                {
                    return m_AudioDevice.IsDefaultDevice();
                }
            }
            return false;
        }

        /// <summary>
        /// These notification methods pass callbacks straight to m_AudioDevice without taking
        /// m_AudioDeviceLock.
        /// </summary>
        public void RegisterVolumeNotification(OnVolumeDelegate OnVolumeDelegate)
        {
            m_AudioDevice.RegisterVolumeNotification(OnVolumeDelegate);
        }

        public void UnregisterVolumeNotification(OnVolumeDelegate OnVolumeDelegate)
        {
            m_AudioDevice.UnregisterVolumeNotification(OnVolumeDelegate);
        }

        public void RegisterMuteNotification(OnMuteDelegate OnMuteDelegate)
        {
            m_AudioDevice.RegisterMuteNotification(OnMuteDelegate);
        }

        public void UnregisterMuteNotification(OnMuteDelegate OnMuteDelegate)
        {
            m_AudioDevice.UnregisterMuteNotification(OnMuteDelegate);
        }

        private readonly EventWaitHandle m_StopEvent = new (false, EventResetMode.ManualReset);
        private readonly EventWaitHandle m_ChangeEvent = new (false, EventResetMode.ManualReset);
        private readonly AudioDevice m_AudioDevice = new ();
        private string m_DevicePath = string.Empty;
        private bool m_bCreateSession = true;
        private QEAD.AudioPlayback? m_pSession;
        private object m_AudioDeviceLock = new object();
        private Thread? m_pThread;
        private const int BUFFER_DURATION = 10;
        private const int RETRY_TIMEOUT = 1000;

        private bool m_bVolumeSet = false;
        private bool m_bVolumeDBSet = false;
        private bool m_bMuteSet = false;
        private bool m_bMute;
        private float m_Volume;
        private float m_VolumeDB;
        private const int EVENT_STOP = 0;
        private const int EVENT_CHANGE = 1;
    }

    /// <summary>
    /// Recording version of the same design: same open-and-retry sequence and cached settings, but
    /// no format-change handling and no internal mute notification.
    /// </summary>
    public class CaptureSessionFeature
    {
        public bool Start(string devicePath, bool bCreateSession = true)
        {
            QEDebug.QE.Verify(m_pThread == null);
            QEDebug.QE.Verify(m_pSession == null);    
            QEDebug.Log.Info("CaptureSessionFeature Start: cpature device id " + devicePath);
            m_DevicePath = devicePath;
            m_bCreateSession = bCreateSession;
            m_StopEvent.Reset();
            
            try
            {
                m_pThread = new Thread(StartThread);
                m_pThread.Start();
            }
            catch (System.Exception e)
            {
                QEDebug.Log.Error("Try to Start Thread failed. " + e);
                m_pThread = null;
                m_DevicePath = string.Empty;
                return false;
            }

            return true;
        }
        
        public void Stop()
        {
            if (m_pThread != null)
            {
                QEDebug.Log.Info("CaptureSessionFeature Stop begin: cpature device id " + m_DevicePath);
                m_StopEvent.Set();
                m_pThread.Join();
                m_pThread = null;
                QEDebug.Log.Info("CaptureSessionFeature Stop finished!");
            }
        }

        /// <summary>
        /// The worker ends only through m_StopEvent; StartRecord is retried once per second until
        /// it succeeds or Stop is signaled.
        /// </summary>
        private void StartThread()
        {
            QEDebug.QE.Verify(!m_AudioDevice.IsOpened);
            QEDebug.QE.Verify(m_pSession == null);

            while (true)
            {
                lock (m_AudioDeviceLock)
                {
                    if (m_AudioDevice.Open(m_DevicePath))
                    {
                        if (m_bVolumeSet)
                        {
                            m_AudioDevice.SetVolume(m_Volume);
                        }
                        else
                        {
                            m_AudioDevice.GetVolume(out m_Volume);
                        }

                        if (m_bMuteSet)
                        {
                            m_AudioDevice.SetMute(m_bMute);
                        }
                        else
                        {
                            m_AudioDevice.GetMute(out m_bMute);    
                        }

                        if (m_bVolumeDBSet)
                        {
                            m_AudioDevice.SetVolumeDB(m_VolumeDB);
                        }
                        else
                        {
                            m_AudioDevice.GetVolumeDB(out m_VolumeDB);    
                        }

                        break;
                    }
                    QEDebug.Log.Error("Try to Open " + m_DevicePath + " failed!");
                }

                if (m_StopEvent.WaitOne(RETRY_TIMEOUT))
                {
                    break;
                }
            }

            // Session setup and Refresh run only when the open loop succeeded; after a stop during
            // opening the device stays closed.
            if (m_AudioDevice.IsOpened)
            {
                if (m_bCreateSession)
                {
                    while (true)
                    {
                        if (m_AudioDevice.GetDefaultFormat(out AUDIO_DEVICE_FORMAT format))
                        {
                            m_pSession = m_AudioDevice.StartRecord(m_DevicePath,
                                QEAudioFormat.QEAF_FLOAT_LE, format.ChannelNum, format.SampleRate,
                                BUFFER_DURATION);
                            if (m_pSession != null)
                            {
                                break;
                            }
                            QEDebug.Log.Error("Try to StartRecord " + m_DevicePath + " failed!");    
                        }
                        else
                        {
                            QEDebug.Log.Error("Try to GetDefaultFormat " + m_DevicePath + " failed!");
                        }
                        
                        if (m_StopEvent.WaitOne(RETRY_TIMEOUT))
                        {
                            break;
                        }
                    }
                }
                // Refresh runs after any record session has been set up.
                m_AudioDevice.Refresh();
            }

            // After setup the worker only waits for Stop; the record session is never rebuilt.
            m_StopEvent.WaitOne();

            if (m_pSession != null)
            {
                m_pSession.StopRecord();
                m_pSession = null;
            }
            
            lock (m_AudioDeviceLock)
            {
                m_AudioDevice.Close();
            }
        }

        public bool IsDeviceOpened()
        {
            lock (m_AudioDeviceLock)
            {
                return m_AudioDevice.IsOpened;
            }
        }

        public bool GetLevel(out float level)
        {
            lock (m_AudioDeviceLock)
            {
                if (m_AudioDevice.IsOpened)
                {
                    return m_AudioDevice.GetLevel(out level);
                }

                level = 0.0f;
                return false;
            }
        }

        public bool GetVolume(out float volume)
        {
            lock (m_AudioDeviceLock)
            {
                if (m_AudioDevice.IsOpened)
                {
                    if (false == m_AudioDevice.GetVolume(out m_Volume))
                    {
                        QEDebug.Log.Error("CaptureSessionFeature GetVolume from AudioDevice failed!");
                        volume = m_Volume;
                        return false;
                    }
                }

                volume = m_Volume;
                return true;    
            }
        }
        
        /// <summary>
        /// While closed, the value is cached and flagged for the worker to apply at open; while
        /// open, the device result is returned.
        /// </summary>
        public bool SetVolume(float volume)
        {
            lock (m_AudioDeviceLock)
            {
                m_Volume = volume;
                if (m_AudioDevice.IsOpened)
                {
                    return m_AudioDevice.SetVolume(m_Volume);
                }
                m_bVolumeSet = true;
                return true;
            }
        }

        public bool GetVolumeDB(out float volume)
        {
            lock (m_AudioDeviceLock)
            {
                if (m_AudioDevice.IsOpened)
                {
                    if (false == m_AudioDevice.GetVolumeDB(out m_VolumeDB))
                    {
                        QEDebug.Log.Error("CaptureSessionFeature GetVolumeDB from AudioDevice failed!");
                        volume = m_VolumeDB;
                        return false;
                    }
                }

                volume = m_VolumeDB;
                return true;
            }
        }

        /// <summary>
        /// Flagged in either state, so each later open pushes the cached dB value.
        /// </summary>
        public bool SetVolumeDB(float volume)
        {
            lock (m_AudioDeviceLock)
            {
                m_VolumeDB = volume;
                m_bVolumeDBSet = true;
                if (m_AudioDevice.IsOpened)
                {
                    return m_AudioDevice.SetVolumeDB(m_VolumeDB);
                }
                return true;
            }
        }

        public bool SetMute(bool bMute)
        {
            lock (m_AudioDeviceLock)
            {
                m_bMute = bMute;
                m_bMuteSet = true;
                if (m_AudioDevice.IsOpened)
                {
                    return m_AudioDevice.SetMute(m_bMute);
                }
                return true;
            }
        }

        public void RegisterVolumeNotification(OnVolumeDelegate OnVolumeDelegate)
        {
            m_AudioDevice.RegisterVolumeNotification(OnVolumeDelegate);
        }

        public void UnregisterVolumeNotification(OnVolumeDelegate OnVolumeDelegate)
        {
            m_AudioDevice.UnregisterVolumeNotification(OnVolumeDelegate);
        }

        public void RegisterMuteNotification(OnMuteDelegate OnMuteDelegate)
        {
            m_AudioDevice.RegisterMuteNotification(OnMuteDelegate);
        }

        public void UnregisterMuteNotification(OnMuteDelegate OnMuteDelegate)
        {
            m_AudioDevice.UnregisterMuteNotification(OnMuteDelegate);
        }

        /// <summary>
        /// When open, the cached mute is refreshed from the device and that call's result is
        /// ignored; true is always returned.
        /// </summary>
        public bool GetMuteState(out bool bMuted)
        {
            lock (m_AudioDeviceLock)
            {
                if (m_AudioDevice.IsOpened)
                {
                    m_AudioDevice.GetMute(out m_bMute);
                }

                bMuted = m_bMute;
                return true;
            }
        }

        /// <summary>
        /// Unlike SetMute, it leaves m_bMuteSet unchanged. A value set here while closed is
        /// therefore replaced by the device's own mute state at the next open, unless SetMute was
        /// called before.
        /// </summary>
        public bool SetMuteState(bool bMuted)
        {
            lock (m_AudioDeviceLock)
            {
                m_bMute = bMuted;
                if (m_AudioDevice.IsOpened)
                {
                    return m_AudioDevice.SetMute(m_bMute);
                }
                return true;    
            }
        }

        public bool IsStarted()
        {
            return m_pThread != null;
        }
        
        private readonly EventWaitHandle m_StopEvent = new (false, EventResetMode.ManualReset);
        private readonly AudioDevice m_AudioDevice = new ();
        private string m_DevicePath = string.Empty;
        private bool m_bCreateSession = true;
        private QEAD.AudioRecord? m_pSession;
        private object m_AudioDeviceLock = new object();
        private Thread? m_pThread;
        private const int BUFFER_DURATION = 10;
        private const int RETRY_TIMEOUT = 1000;

        private bool m_bVolumeSet = false;
        private bool m_bVolumeDBSet = false;
        private bool m_bMuteSet = false;
        private bool m_bMute;
        private float m_Volume;
        private float m_VolumeDB;
    }
}
