using System;
using System.Runtime.InteropServices;
using QECommon;
using QEDebug;
using static QEAD.API;

namespace QEAD
{
    public class AudioPlayback
    {
        private HQEAUDIOPLAYBACK m_AudioPlayback;

        public AudioPlayback(HQEAUDIOPLAYBACK audioPlayback)
        {
            QE.Verify(audioPlayback != HQEAUDIOPLAYBACK.Zero);
            m_AudioPlayback = audioPlayback;
        }

        ~AudioPlayback()
        {
            QE.Verify(m_AudioPlayback == HQEAUDIOPLAYBACK.Zero);
        }

        public HQEAUDIOPLAYBACK getHandle()
        {
            return m_AudioPlayback;
        }


        /*
        * Function:   	StartPlayback
        * Description: 	Open audio playback on a device
        * Input:		deviceID			- deviceID	
        *               format              - PCM format	
        *               channelCount        - desired channel count, 1 or 2	
        *               sampleRate          - desired sample rate	
        *               bufferDuration      - desired playback buffer duration in milliseconds	
        * Output:		None
        */
        public bool StartPlayback(String deviceID, QEAudioFormat format, uint channelCount, uint sampleRate, uint bufferDuration)
        {
            QE.Verify(deviceID != null);
            QE.Verify(m_AudioPlayback == HQEAUDIODEVICE.Zero);
            m_AudioPlayback = API.QEADStartPlayback(deviceID, format, channelCount, sampleRate, bufferDuration);
            return m_AudioPlayback != HQEAUDIODEVICE.Zero;
        }


        /*
        * Function:   	LockWrite
        * Description: 	Locks the block api read/write buffer and returns the number of frames available to read/write.
        * Input:		pNumFramesToWrite	- desired numframes for write to fill, if 0, audio card returns zero buffer ptr and 0 frames(main purpose to stop)
        * Output:		ppBuffer		- pointer to start of available read/write buffer, actual buffer is min(pNumFramesToWrite,*pNumFramesAvailable)
        *				pNumFramesAvailable - number of frames available to be read/write
        */
        public bool LockWrite(ref IntPtr ppBuffer, ref uint pNumFramesRequested)
        {
            QE.Verify(m_AudioPlayback != HQEAUDIODEVICE.Zero);
            return API.QEADLockWrite(m_AudioPlayback, ref ppBuffer, ref pNumFramesRequested) != HM_FALSE;
        }


        /*
        * Function:   	UnlockWrite
        * Description: 	Finishes writes and releases lock on the block api write buffer.
        * Input:		numFramesWritten	- number of frames written
        * Output:		None
        */
        public void UnlockWrite(uint numFramesWritten)
        {
            QE.Verify(m_AudioPlayback != HQEAUDIODEVICE.Zero);
            QE.Verify(API.QEADUnlockWrite(m_AudioPlayback, numFramesWritten) != HM_FALSE);
        }


        /*
        * Function:   	Write
        * Description: 	Write PCM data
        * Input:		pBuffer				- buffer	
        *				numFramesRequested	- number of frames to write
        * Output:		None
        */
        public bool Write(IntPtr pBuffer, uint numFramesRequested)
        {
            QE.Verify(m_AudioPlayback != HQEAUDIODEVICE.Zero);
            return API.QEADWrite(m_AudioPlayback, pBuffer, numFramesRequested) != HM_FALSE;
        }

        /*
        * Function:   	PreStopPlayback
        * Description: 	Notify audio playback stop event
        * Input:		None
        * Output:		None
        */
        public void PreStopPlayback()
        {
            QE.Verify(m_AudioPlayback != HQEAUDIODEVICE.Zero);
            QE.Verify(API.QEADPreStopPlayback(m_AudioPlayback) != HM_FALSE);
        }

        /*
        * Function:   	StopPlayback
        * Description: 	Close audio playback on a device
        * Input:		None
        * Output:		None
        */
        public void StopPlayback()
        {
            if (m_AudioPlayback == HQEAUDIODEVICE.Zero)
                return;
            QE.Verify(API.QEADStopPlayback(m_AudioPlayback) != HM_FALSE);
            m_AudioPlayback = HQEAUDIODEVICE.Zero;
        }
    }

    public class AudioFilePlayback
    {
        private HQEFILEPLAYBACK m_FilePlayBack;
        private OnAudioCallBacksDelegate m_pFilePlaybackDelegate;
        private GCHandle m_GCHandle;


        public AudioFilePlayback()
        {
            m_FilePlayBack = HQEFILEPLAYBACK.Zero;
        }

        ~AudioFilePlayback()
        {
            QE.Verify(m_FilePlayBack == HQEFILEPLAYBACK.Zero);
            QE.Verify(m_pFilePlaybackDelegate == null);
            QE.Verify(!m_GCHandle.IsAllocated);
        }

        public bool StartFilePlayBack(String deviceID, String audioFile)
        {
            QE.Verify(deviceID != null);
            QE.Verify(m_FilePlayBack == HQEFILEPLAYBACK.Zero);
            QE.Verify(!m_GCHandle.IsAllocated);

            //Callback
            m_GCHandle = GCHandle.Alloc(this);
            QE.Verify(m_GCHandle.IsAllocated);
            m_FilePlayBack = API.QEADStartPlaybackFile(deviceID, audioFile, in s_Callbacks, GCHandle.ToIntPtr(m_GCHandle));
            if (m_FilePlayBack == HQEFILEPLAYBACK.Zero)
            {
                m_GCHandle.Free();
                return false;
            }

            return true;
        }

        public HQEFILEPLAYBACK getHandle()
        {
            return m_FilePlayBack;
        }

        /*
        * Function:   	PausePlayback
        * Description: 	Pause audio playback on a device
        * Input:		None
        * Output:		None
        */
        public void PausePlayback()
        {
            QE.Verify(m_FilePlayBack != HQEFILEPLAYBACK.Zero);

            QE.Verify(API.QEADPausePlaybackFile(m_FilePlayBack) != HM_FALSE);
        }

        /*
        * Function:   	ResumePlayback
        * Description: 	Resume audio playback on a device
        * Input:		None
        * Output:		None
        */
        public void ResumePlayback()
        {
            QE.Verify(m_FilePlayBack != HQEFILEPLAYBACK.Zero);

            QE.Verify(API.QEADResumePlaybackFile(m_FilePlayBack) != HM_FALSE);
        }

        /*
        * Function:   	StopPlayback
        * Description: 	Close audio playback on a device
        * Input:		None
        * Output:		None
        */
        public void StopPlayback()
        {
            if (m_FilePlayBack == HQEFILEPLAYBACK.Zero)
                return;

            QE.Verify(m_GCHandle.IsAllocated);

            QE.Verify(API.QEADStopPlaybackFile(m_FilePlayBack) != HM_FALSE);
            m_FilePlayBack = HQEFILEPLAYBACK.Zero;

            m_GCHandle.Free();
        }

        

        /*
        * Function:   	RegisterPlaybackFinishNotification
        * Description: 	Register a finish playback natification callback function.
        * Input:		filePlaybackDelegate			- callback function for report playback status 	
        * Output:		None
        */
        public bool RegisterPlaybackFinishNotification(OnAudioCallBacksDelegate filePlaybackDelegate)
        {
            QE.Verify(filePlaybackDelegate != null);
            QE.Verify(m_pFilePlaybackDelegate == null);

            m_pFilePlaybackDelegate = filePlaybackDelegate;

            return true;
        }

        /*
        * Function:   	UnregisterPlaybackFinishNotification
        * Description: 	Unregister a playback natification callback function.
        * Input:		None
        * Output:		None
        */
        public void UnregisterPlaybackFinishNotification()
        {
            m_pFilePlaybackDelegate = null;
        }


        private static AUDIO_CALLBACKS s_Callbacks = new AUDIO_CALLBACKS
        {
            OnPlaybackFinish = OnPlaybackFinishProc
        };

        private static void OnPlaybackFinishProc(IntPtr context, uint data)
        {
            QE.Verify(context != IntPtr.Zero);

            ClassConvert.IntPtrToClass<AudioFilePlayback>(context).OnPlaybackFinish(data);
        }
        protected void OnPlaybackFinish(UInt32 data)
        {
            if (m_pFilePlaybackDelegate != null)
            {
                m_pFilePlaybackDelegate(data);
            }
        }
    }


    public class AudioRecord
    {
        private HQEAUDIORECORD m_AudioRecord;

        public AudioRecord(HQEAUDIORECORD audioRecord)
        {
            QE.Verify(audioRecord != HQEAUDIORECORD.Zero);
            m_AudioRecord = audioRecord;
        }

        ~AudioRecord()
        {
            QE.Verify(m_AudioRecord == HQEAUDIORECORD.Zero);
        }

        public HQEAUDIORECORD getHandle()
        {
            return m_AudioRecord;
        }

        /*
        * Function:   	StartRecord
        * Description: 	Start audio record on a device
        * Input:		deviceID			- deviceID	
        *               format              - PCM format	
        *               channelCount        - desired channel count, 1 or 2	
        *               sampleRate          - desired sample rate	
        *               bufferDuration      - desired record buffer duration in milliseconds	
        * Output:		None
        */
        public bool StartRecord(String deviceID, QEAudioFormat format, uint channelCount, uint sampleRate, uint bufferDuration)
        {
            QE.Verify(deviceID != null);
            QE.Verify(m_AudioRecord == HQEAUDIODEVICE.Zero);
            m_AudioRecord = API.QEADStartRecord(deviceID, format, channelCount, sampleRate, bufferDuration);
            return m_AudioRecord != HQEAUDIODEVICE.Zero;
        }


        /*
        * Function:   	LockRead
        * Description: 	Locks the block api read buffer and returns the number of frames available to read.
        * Input:		pNumFramesToRead - desired numframes for read to release
        * Output:		ppBuffer		- pointer to start of available read buffer, actual buffer is min(pNumFramesToRead,*pNumFramesAvailable)
        *				pNumFramesAvailable - number of frames available to be read
        */
        public bool LockRead(ref IntPtr ppBuffer, ref uint pNumFramesToRead)
        {
            QE.Verify(m_AudioRecord != HQEAUDIORECORD.Zero);
            return API.QEADLockRead(m_AudioRecord, ref ppBuffer, ref pNumFramesToRead) != HM_FALSE;
        }


        /*
        * Function:   	UnlockRead
        * Description: 	Finishes reads and releases lock on the block api read buffer.
        * Input:		numFramesRead	- number of frames read
        * Output:		None
        */
        public void UnlockRead(uint numFramesRead)
        {
            QE.Verify(m_AudioRecord != HQEAUDIORECORD.Zero);
            QE.Verify(API.QEADUnlockRead(m_AudioRecord, numFramesRead) != HM_FALSE);
        }


        /*
        * Function:   	Read
        * Description: 	Read PCM data
        * Input:		pBuffer				- buffer	
        *				pNumFramesToRead	- desired numframes for read to release
        * Output:		None
        */
        public bool Read(IntPtr pBuffer, ref uint pNumFramesToRead)
        {
            QE.Verify(m_AudioRecord != HQEAUDIORECORD.Zero);
            return API.QEADRead(m_AudioRecord, pBuffer, ref pNumFramesToRead) != HM_FALSE;
        }

        /*
        * Function:   	PreStopRecord
        * Description: 	Notify audio record stop event
        * Input:		None
        * Output:		None
        */
        public void PreStopRecord()
        {
            QE.Verify(m_AudioRecord != HQEAUDIORECORD.Zero);
            QE.Verify(API.QEADPreStopRecord(m_AudioRecord) != HM_FALSE);
        }


        /*
        * Function:   	StopRecord
        * Description: 	Stop audio record on a device
        * Input:		None
        * Output:		None
        */
        public void StopRecord()
        {
            if (m_AudioRecord == HQEAUDIORECORD.Zero)
                return;

            QE.Verify(API.QEADStopRecord(m_AudioRecord) != HM_FALSE);
            m_AudioRecord = HQEAUDIORECORD.Zero;
        }
    }



    public class AudioFileRecord
    {
        private HQEFILERECORD m_FileRecord;
        private OnAudioCallBacksDelegate m_pFileRecordDelegate;
        private GCHandle m_GCHandle;

        public AudioFileRecord()
        {
            m_FileRecord = HQEFILERECORD.Zero;
        }

        ~AudioFileRecord()
        {
            QE.Verify(m_FileRecord == HQEFILERECORD.Zero);
            QE.Verify(m_pFileRecordDelegate == null);
            QE.Verify(!m_GCHandle.IsAllocated);
        }

        public bool StartFileRecord(String deviceID, String audioFile)
        {
            QE.Verify(deviceID != null);
            QE.Verify(m_FileRecord == HQEFILERECORD.Zero);
            QE.Verify(!m_GCHandle.IsAllocated);

            //Callback
            m_GCHandle = GCHandle.Alloc(this);
            QE.Verify(m_GCHandle.IsAllocated);
            m_FileRecord = API.QEADStartRecordFile(deviceID, audioFile, in s_Callbacks, GCHandle.ToIntPtr(m_GCHandle));
            if (m_FileRecord == HQEFILERECORD.Zero)
            {
                m_GCHandle.Free();
                return false;
            }
            return true;
        }

        public bool StartFileRecordWithFormat(String deviceID, String audioFile,
                                            QEAudioFormat format, uint channelCount, uint sampleRate,
                                            uint bufferDuration)
        {
            QE.Verify(deviceID != null);
            QE.Verify(m_FileRecord == HQEFILERECORD.Zero);
            QE.Verify(!m_GCHandle.IsAllocated);

            m_GCHandle = GCHandle.Alloc(this);
            QE.Verify(m_GCHandle.IsAllocated);
            m_FileRecord = API.QEADStartRecordFileWithFormat(deviceID, audioFile,
                format, channelCount, sampleRate, bufferDuration,
                in s_Callbacks, GCHandle.ToIntPtr(m_GCHandle));
            if (m_FileRecord == HQEFILERECORD.Zero)
            {
                m_GCHandle.Free();
                return false;
            }
            return true;
        }


        public HQEFILERECORD getHandle()
        {
            return m_FileRecord;
        }

        /*
        * Function:   	PauseRecord
        * Description: 	Pause audio record on a device
        * Input:		None
        * Output:		None
        */
        public void PauseRecord()
        {
            QE.Verify(m_FileRecord != HQEFILERECORD.Zero);

            QE.Verify(API.QEADPauseRecordFile(m_FileRecord) != HM_FALSE);
        }

        /*
        * Function:   	ResumeRecord
        * Description: 	Resume audio record on a device
        * Input:		None
        * Output:		None
        */
        public void ResumeRecord()
        {
            QE.Verify(m_FileRecord != HQEFILERECORD.Zero);

            QE.Verify(API.QEADResumeRecordFile(m_FileRecord) != HM_FALSE);
        }

        /*
        * Function:   	StopRecord
        * Description: 	Close audio record on a device
        * Input:		None
        * Output:		None
        */
        public void StopRecord()
        {
            if (m_FileRecord == HQEFILERECORD.Zero)
                return;

            QE.Verify(m_GCHandle.IsAllocated);

            QE.Verify(API.QEADStopRecordFile(m_FileRecord) != HM_FALSE);
            m_FileRecord = HQEFILERECORD.Zero;

            m_GCHandle.Free();
        }

       

        /*
        * Function:   	RegisterRecordFinishNotification
        * Description: 	Register a finish recording natification callback function.
        * Input:		fileRecordDelegate			- callback function for report recording status 	
        * Output:		None
        */
        public bool RegisterRecordFinishNotification(OnAudioCallBacksDelegate fileRecordDelegate)
        {
            QE.Verify(fileRecordDelegate != null);
            QE.Verify(m_pFileRecordDelegate == null);

            m_pFileRecordDelegate = fileRecordDelegate;

            return true;
        }

        /*
        * Function:   	UnregisterRecordFinishNotification
        * Description: 	Unregister a recording natification callback function.
        * Input:		None
        * Output:		None
        */
        public void UnregisterRecordFinishNotification()
        {
            m_pFileRecordDelegate = null;
        }


        private static AUDIO_CALLBACKS s_Callbacks = new AUDIO_CALLBACKS
        {
            OnRecordFinish = OnRecordFinishProc
        };


        private static void OnRecordFinishProc(IntPtr context, uint data)
        {
            QE.Verify(context != IntPtr.Zero);

            ClassConvert.IntPtrToClass<AudioFileRecord>(context).OnRecordFinish(data);
        }


        protected void OnRecordFinish(UInt32 data)
        {
            if (m_pFileRecordDelegate != null)
            {
                m_pFileRecordDelegate(data);
            }
        }
    }
}
