/*
 * Wraps one native audio endpoint handle with open and close, volume, mute, level and format
 * calls, and raises managed events when the native side reports changes. Open or OpenDefaultDevice
 * gets the handle, pins this instance with a GCHandle, and registers the shared static callback
 * table with that handle's pointer as context. Each static callback proc turns the context back
 * into the instance and raises the matching multicast delegate. Close undoes the steps in reverse,
 * and the finalizer expects Close to have run and every subscriber to have been removed.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace QEAD
{
    public class AudioDevice
    {
        /// <summary>
        /// Native device handle. It is IntPtr.Zero whenever the device is not open, and IsOpened
        /// and the Verify checks rely on that.
        /// </summary>
        public volatile IntPtr m_AudioDevice;

        public AudioDevice()
        {
            m_AudioDevice = IntPtr.Zero;
        }

        /// <summary>
        /// Raises no event and frees nothing; it only checks that Close ran and every delegate list
        /// was emptied. While the GCHandle is allocated it keeps this object reachable, so an
        /// instance that was opened but never closed is not collected.
        /// </summary>
        ~AudioDevice()
        {
            QEDebug.QE.Verify(m_AudioDevice == IntPtr.Zero);
            QEDebug.QE.Verify(m_pMuteDelegate == null);
            QEDebug.QE.Verify(m_pVolumeDelegate == null);
            QEDebug.QE.Verify(m_pDeviceFormatChangedDelegate == null);
            QEDebug.QE.Verify(m_pPropertyValueDelegate == null);
            QEDebug.QE.Verify(m_pDefaultDeviceChangedDelegate == null);
            QEDebug.QE.Verify(!m_GCHandle.IsAllocated);
        }

        public bool IsOpened
        {
            get { return m_AudioDevice != IntPtr.Zero; }
        }

        /// <summary>
        /// Requires the device to be closed. On success the handle, the GCHandle and the native
        /// callback registration all exist together. On any failure none of them remain, so Open
        /// can be called again.
        /// </summary>
        public bool Open(string devicePath)
        {
            QEDebug.QE.Verify(m_AudioDevice == IntPtr.Zero);
            QEDebug.QE.Verify(s_Callbacks.OnMuteChanged != null);
            QEDebug.QE.Verify(s_Callbacks.OnVolumeChanged != null);
            QEDebug.QE.Verify(s_Callbacks.OnDeviceFormatChanged != null);
            QEDebug.QE.Verify(s_Callbacks.OnPropertyValueChanged != null);
            QEDebug.QE.Verify(s_Callbacks.OnDefaultDeviceChanged != null);
            QEDebug.QE.Verify(!m_GCHandle.IsAllocated);

            m_AudioDevice = API.QEADOpenAudioDevice(devicePath);

            if (m_AudioDevice == IntPtr.Zero)
            {
                return false;
            }

            // The handle is taken only after the native open succeeds, so a failed open leaves
            // nothing to free. Its pointer is the context that the static procs get back from
            // native code.
            m_GCHandle = GCHandle.Alloc(this);
            QEDebug.QE.Verify(m_GCHandle.IsAllocated);

            // If registration returns 0, the steps are undone in reverse order: free the handle,
            // close the native device, then clear the field so IsOpened is false.
            if (API.QEADRegisterAudioCallback(m_AudioDevice, s_Callbacks, GCHandle.ToIntPtr(m_GCHandle)) == 0)
            {
                m_GCHandle.Free();

                QEDebug.QE.Verify(API.QEADCloseAudioDevice(m_AudioDevice) != 0);
                m_AudioDevice = IntPtr.Zero;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Same sequence and failure rollback as Open, but the native side picks the default
        /// endpoint. A true bCapture selects recording and false selects playback.
        /// </summary>
        public bool OpenDefaultDevice(bool bCapture)
        {
            QEDebug.QE.Verify(m_AudioDevice == IntPtr.Zero);
            QEDebug.QE.Verify(s_Callbacks.OnMuteChanged != null);
            QEDebug.QE.Verify(s_Callbacks.OnVolumeChanged != null);
            QEDebug.QE.Verify(s_Callbacks.OnDeviceFormatChanged != null);
            QEDebug.QE.Verify(s_Callbacks.OnPropertyValueChanged != null);
            QEDebug.QE.Verify(s_Callbacks.OnDefaultDeviceChanged != null);
            QEDebug.QE.Verify(!m_GCHandle.IsAllocated);

            if (bCapture)
            {
                m_AudioDevice = API.QEADOpenDefaultCapture();
            }
            else
            {
                m_AudioDevice = API.QEADOpenDefaultPlayback();
            }

            if (m_AudioDevice == IntPtr.Zero)
            {
                return false;
            }

            m_GCHandle = GCHandle.Alloc(this);
            QEDebug.QE.Verify(m_GCHandle.IsAllocated);

            if (API.QEADRegisterAudioCallback(m_AudioDevice, s_Callbacks, GCHandle.ToIntPtr(m_GCHandle)) == 0)
            {
                m_GCHandle.Free();

                QEDebug.QE.Verify(API.QEADCloseAudioDevice(m_AudioDevice) != 0);
                m_AudioDevice = IntPtr.Zero;

                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing when the device is not open, so repeated calls are harmless. Callbacks are
        /// unregistered before the device is closed and the GCHandle is freed, so native code
        /// cannot call back with a context that points to a freed handle.
        /// </summary>
        public void Close()
        {
            if (m_AudioDevice == IntPtr.Zero)
                return;

            QEDebug.QE.Verify(m_GCHandle.IsAllocated);
            QEDebug.QE.Verify(API.QEADUnregisterAudioCallback(m_AudioDevice) != 0);

            QEDebug.QE.Verify(API.QEADCloseAudioDevice(m_AudioDevice) != 0);
            m_AudioDevice = IntPtr.Zero;

            m_GCHandle.Free();
        }

        /// <summary>
        /// Reads the current mute and volume and pushes them to subscribers as if native code had
        /// reported them. Each value is skipped on its own when its read fails, so a failed mute
        /// read still lets volume be delivered.
        /// </summary>
        public void Refresh()
        {
            QEDebug.QE.Verify(IsOpened);

            bool bMute;
            if (this.GetMute(out bMute))
                this.OnMuteChanged(bMute);

            float volume;
            if (this.GetVolume(out volume))
                this.OnVolumeChanged(volume);
        }

        /// <summary>
        /// The getters and setters below all require an open device and turn a nonzero native
        /// result into true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool SetVolume(float volume)
        {
            QEDebug.QE.Verify(m_AudioDevice != IntPtr.Zero);

            return (API.QEADSetVolume(m_AudioDevice, volume) != 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetVolume(out float volume)
        {
            QEDebug.QE.Verify(m_AudioDevice != IntPtr.Zero);

            return (API.QEADGetVolume(m_AudioDevice, out volume) != 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool SetVolumeDB(float volume)
        {
            QEDebug.QE.Verify(m_AudioDevice != IntPtr.Zero);

            return (API.QEADSetVolumeDB(m_AudioDevice, volume) != 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetVolumeDB(out float volumeDB)
        {
            QEDebug.QE.Verify(m_AudioDevice != IntPtr.Zero);

            return (API.QEADGetVolumeDB(m_AudioDevice, out volumeDB) != 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool SetMute(bool bMute)
        {
            QEDebug.QE.Verify(m_AudioDevice != IntPtr.Zero);

            // Native code takes an int flag, so true becomes 1 and false becomes 0.
            return (API.QEADSetMute(m_AudioDevice, bMute == true ? 1 : 0) != 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetMute(out bool bMute)
        {
            QEDebug.QE.Verify(m_AudioDevice != IntPtr.Zero);

            int nMute;
            // Any nonzero native mute value counts as muted, so 1 and 2 both give true. On failure
            // the out value is set to false as well as the method returning false.
            if (API.QEADGetMute(m_AudioDevice, out nMute) != 0)
            {
                bMute = ((nMute == 0) ? false : true);

                return true;
            }

            bMute = false;

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetLevel(out float level)
        {
            QEDebug.QE.Verify(m_AudioDevice != IntPtr.Zero);

            return (API.QEADGetLevel(m_AudioDevice, out level) != 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool GetDefaultFormat(out AUDIO_DEVICE_FORMAT format)
        {
            QEDebug.QE.Verify(m_AudioDevice != IntPtr.Zero);

            return (API.QEADGetDefaultFormat(m_AudioDevice, out format) != 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool SetDefaultFormat(in AUDIO_DEVICE_FORMAT format)
        {
            QEDebug.QE.Verify(m_AudioDevice != IntPtr.Zero);

            return (API.QEADSetDefaultFormat(m_AudioDevice, format) != 0);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetDeviceFriendlyName()
        {
            QEDebug.QE.Verify(m_AudioDevice != IntPtr.Zero);

            // The native call returns a pointer to a null-terminated UTF-16 string.
            // Marshal.PtrToStringUni returns null for IntPtr.Zero, and the Verify below checks for
            // that case.
            var pFriendlyName = Marshal.PtrToStringUni(API.QEADGetFriendlyName(m_AudioDevice));
            QEDebug.QE.Verify(pFriendlyName != null);

            return pFriendlyName;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsDefaultDevice()
        {
            QEDebug.QE.Verify(m_AudioDevice != IntPtr.Zero);

            return (API.QEADIsDefaultDevice(m_AudioDevice) != 0);
        }

        /// <summary>
        /// The role defaults to QE_CONSOLE when the caller does not pass one.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool SetAsDefaultDevice(QEDefaultDeviceType type = QEDefaultDeviceType.QE_CONSOLE)
        {
            QEDebug.QE.Verify(m_AudioDevice != IntPtr.Zero);

            return (API.QEADSetAsDefaultDevice(m_AudioDevice, type) != 0);
        }

        /// <summary>
        /// Handlers are combined into a multicast delegate. Registering the same handler twice
        /// makes it run twice per event. Each matching Unregister removes one occurrence, and
        /// removing a handler that is not registered leaves the list unchanged.
        /// </summary>
        public void RegisterMuteNotification(OnMuteDelegate muteDelegate)
        {
            QEDebug.QE.Verify(muteDelegate != null);
            m_pMuteDelegate += muteDelegate;
        }

        public void UnregisterMuteNotification(OnMuteDelegate muteDelegate)
        {
            m_pMuteDelegate -= muteDelegate;
        }

        public void RegisterVolumeNotification(OnVolumeDelegate volumeDelegate)
        {
            QEDebug.QE.Verify(volumeDelegate != null);
            m_pVolumeDelegate += volumeDelegate;
        }

        public void UnregisterVolumeNotification(OnVolumeDelegate volumeDelegate)
        {
            m_pVolumeDelegate -= volumeDelegate;
        }

        public void RegisterDeviceFormatChangedNotification(OnDeviceFormatChangedDelegate deviceFormatChangedDelegate)
        {
            QEDebug.QE.Verify(deviceFormatChangedDelegate != null);
            m_pDeviceFormatChangedDelegate += deviceFormatChangedDelegate;
        }

        public void UnregisterDeviceFormatChangedNotification(OnDeviceFormatChangedDelegate deviceFormatChangedDelegate)
        {
            m_pDeviceFormatChangedDelegate -= deviceFormatChangedDelegate;
        }

        public void RegisterPropertyValueNotification(OnPropertyValueDelegate propertyValueDelegate)
        {
            QEDebug.QE.Verify(propertyValueDelegate != null);
            m_pPropertyValueDelegate += propertyValueDelegate;
        }

        public void UnregisterPropertyValueNotification(OnPropertyValueDelegate propertyValueDelegate)
        {
            m_pPropertyValueDelegate -= propertyValueDelegate;
        }

        public void RegisterDefaultDeviceChangedNotification(OnDefaultDeviceChangedDelegate defaultDeviceChangedDelegate)
        {
            QEDebug.QE.Verify(defaultDeviceChangedDelegate != null);
            m_pDefaultDeviceChangedDelegate += defaultDeviceChangedDelegate;
        }

        public void UnregisterDefaultDeviceChangedNotification(OnDefaultDeviceChangedDelegate defaultDeviceChangedDelegate)
        {
            m_pDefaultDeviceChangedDelegate -= defaultDeviceChangedDelegate;
        }

        /// <summary>
        /// Requires this device to be open, though the native start call gets deviceID and not this
        /// instance's handle. Returns null when native start fails. Otherwise the returned
        /// AudioPlayback owns the native pointer and is stopped through PreStopPlayback and
        /// StopPlayback.
        /// </summary>
        public AudioPlayback StartPlayback(string deviceID, QEAudioFormat format, uint channelCount, uint sampleRate, uint bufferDuration)
        {
            QEDebug.QE.Verify(deviceID != null);
            QEDebug.QE.Verify(m_AudioDevice != IntPtr.Zero);

            var pAudioPlayback = API.QEADStartPlayback(deviceID, format, channelCount, sampleRate, bufferDuration);
            if (pAudioPlayback == IntPtr.Zero)
                return null;

            return new AudioPlayback(pAudioPlayback);
        }

        /// <summary>
        /// These stop methods only forward to the object passed in and do not touch this device's
        /// state.
        /// </summary>
        public void PreStopPlayback(AudioPlayback audioPlayback)
        {
            audioPlayback.PreStopPlayback();
        }

        public void StopPlayback(AudioPlayback audioPlayback)
        {
            audioPlayback.StopPlayback();
        }

        /// <summary>
        /// Unlike StartPlayback, this does not require the device to be open. The AudioFilePlayback
        /// starts itself, and null means its start failed.
        /// </summary>
        public AudioFilePlayback StartPlaybackFile(string deviceID, string audioFile)
        {
            QEDebug.QE.Verify(deviceID != null);
            QEDebug.QE.Verify(audioFile != null);

            var fileAudioPlayback = new AudioFilePlayback();

            if (!fileAudioPlayback.StartFilePlayBack(deviceID, audioFile))
                return null;

            return fileAudioPlayback;
        }

        public void StopPlaybackFile(AudioFilePlayback audioPlayback)
        {
            audioPlayback.StopPlayback();
        }

        /// <summary>
        /// Mirrors StartPlayback for capture: requires an open device, passes deviceID to native
        /// code, and returns null when native start fails.
        /// </summary>
        public AudioRecord StartRecord(string deviceID, QEAudioFormat format, uint channelCount, uint sampleRate, uint bufferDuration)
        {
            QEDebug.QE.Verify(deviceID != null);
            QEDebug.QE.Verify(m_AudioDevice != IntPtr.Zero);

            var pAudioRecord = API.QEADStartRecord(deviceID, format, channelCount, sampleRate, bufferDuration);
            if (pAudioRecord == IntPtr.Zero)
                return null;

            return new AudioRecord(pAudioRecord);
        }

        public void PreStopRecord(AudioRecord audioRecord)
        {
            audioRecord.PreStopRecord();
        }

        public void StopRecord(AudioRecord audioRecord)
        {
            audioRecord.StopRecord();
        }

        /// <summary>
        /// Like StartPlaybackFile, this needs no open device. It returns null when the
        /// AudioFileRecord reports that it failed to start.
        /// </summary>
        public AudioFileRecord StartRecordFile(string deviceID, string audioFile)
        {
            QEDebug.QE.Verify(deviceID != null);
            QEDebug.QE.Verify(audioFile != null);

            var audioFileRecord = new AudioFileRecord();

            if (!audioFileRecord.StartFileRecord(deviceID, audioFile))
                return null;

            return audioFileRecord;
        }

        /// <summary>
        /// Same as StartRecordFile, except the format, channel count, sample rate and buffer
        /// duration are passed on instead of the defaults being used.
        /// </summary>
        public AudioFileRecord StartRecordWithFormat(string deviceID, string audioFile, QEAudioFormat format, uint channelCount, uint sampleRate, uint bufferDuration)
        {
            QEDebug.QE.Verify(deviceID != null);
            QEDebug.QE.Verify(audioFile != null);

            var audioFileRecord = new AudioFileRecord();

            if (!audioFileRecord.StartFileRecordWithFormat(deviceID, audioFile, format, channelCount, sampleRate, bufferDuration))
                return null;

            return audioFileRecord;
        }

        public void StopRecordFile(AudioFileRecord audioFileRecord)
        {
            audioFileRecord.StopRecord();
        }

        /// <summary>
        /// Static entry points in s_Callbacks. Native code passes back the context given at
        /// registration, which is the GCHandle pointer of the instance that opened the device. That
        /// pointer is resolved to the instance so the event reaches the right object.
        /// </summary>
        private static void OnMuteChangedProc(IntPtr context, bool data)
        {
            QEDebug.QE.Verify(context != IntPtr.Zero);

            QECommon.ClassConvert.IntPtrToClass<AudioDevice>(context).OnMuteChanged(data);
        }

        private static void OnVolumeChangedProc(IntPtr context, float data)
        {
            QEDebug.QE.Verify(context != IntPtr.Zero);

            QECommon.ClassConvert.IntPtrToClass<AudioDevice>(context).OnVolumeChanged(data);
        }

        private static void OnDeviceFormatChangedProc(IntPtr context)
        {
            QEDebug.QE.Verify(context != IntPtr.Zero);

            QECommon.ClassConvert.IntPtrToClass<AudioDevice>(context).OnDeviceFormatChanged();
        }

        private static void OnPropertyValueChangedProc(IntPtr context)
        {
            QEDebug.QE.Verify(context != IntPtr.Zero);

            QECommon.ClassConvert.IntPtrToClass<AudioDevice>(context).OnPropertyValueChanged();
        }

        /// <summary>
        /// Only the exact value 1 maps to true, so any other value, including other nonzero ones,
        /// is delivered as false.
        /// </summary>
        private static void OnDefaultDeviceChangedProc(IntPtr context, int bDefault)
        {
            QEDebug.QE.Verify(context != IntPtr.Zero);

            QECommon.ClassConvert.IntPtrToClass<AudioDevice>(context).OnDefaultDeviceChanged(bDefault == 1);
        }

        /// <summary>
        /// The null-conditional invoke makes an event with no subscribers a no-op. Refresh also
        /// uses these methods to push values that were polled rather than reported.
        /// </summary>
        protected void OnMuteChanged(bool bMute)
        {
            m_pMuteDelegate?.Invoke(bMute);
        }

        protected void OnVolumeChanged(float volume)
        {
            m_pVolumeDelegate?.Invoke(volume);
        }

        protected void OnDeviceFormatChanged()
        {
            m_pDeviceFormatChangedDelegate?.Invoke();
        }

        protected void OnPropertyValueChanged()
        {
            m_pPropertyValueDelegate?.Invoke();
        }

        protected void OnDefaultDeviceChanged(bool bDefault)
        {
            m_pDefaultDeviceChangedDelegate?.Invoke(bDefault);
        }

        /// <summary>
        /// One multicast delegate per event kind. Each must be null again before finalization, as
        /// the finalizer checks.
        /// </summary>
        private OnMuteDelegate m_pMuteDelegate;
        private OnVolumeDelegate m_pVolumeDelegate;
        private OnDeviceFormatChangedDelegate m_pDeviceFormatChangedDelegate;
        private OnDefaultDeviceChangedDelegate m_pDefaultDeviceChangedDelegate;
        private OnPropertyValueDelegate m_pPropertyValueDelegate;
        /// <summary>
        /// Allocated only while the device is open, and freed in Close or on a failed registration.
        /// </summary>
        private GCHandle m_GCHandle;
        /// <summary>
        /// A single table shared by all instances and told apart by the context pointer. Because it
        /// is held in a static field, the delegate instances stay reachable as long as the type is
        /// loaded, which covers every moment native code may call them.
        /// </summary>
        private static DEVICE_CALLBACKS s_Callbacks = new DEVICE_CALLBACKS()
        {
            OnMuteChanged = OnMuteChangedProc,
            OnVolumeChanged = OnVolumeChangedProc,
            OnDeviceFormatChanged = OnDeviceFormatChangedProc,
            OnPropertyValueChanged = OnPropertyValueChangedProc,
            OnDefaultDeviceChanged = OnDefaultDeviceChangedProc
        };
    }
}
