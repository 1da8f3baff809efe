/*
 * Declares the managed entry points into the native "AudioDevice" library and exposes its global
 * initialize and shutdown calls to the rest of the program. The internal API class maps each
 * native export one to one with the stdcall convention: opening a device or starting a playback or
 * record session returns an opaque nint handle, and the later calls for volume, mute, format,
 * buffer locking, pause, resume and stop take that handle back. Most other exports return an int
 * status compared against HM_TRUE and HM_FALSE. Global is the only public type, and it wraps just
 * the initialize and uninitialize pair.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QEAD;

/// <summary>
/// Kept internal so that callers outside the assembly cannot reach the raw handles, pointers and
/// int status codes directly.
/// </summary>
internal class API
{
    /// <summary>
    /// The native side reports booleans as 4-byte ints, so these two values stand in for true and
    /// false in both results and arguments, for example the bMuted flag.
    /// </summary>
    public const int HM_TRUE = 1;
    public const int HM_FALSE = 0;

    /// <summary>
    /// Given without a file extension, so .NET library probing adds the platform's usual extension
    /// and prefix when it loads the library.
    /// </summary>
    private const string DLL_NAME = "AudioDevice";

    /// <summary>
    /// The log path is marshaled as LPStr, a narrow ANSI string, while every device ID and file
    /// path below uses LPWStr, a UTF-16 string. Characters outside the ANSI code page may therefore
    /// not survive in this path.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADInitialize")]
    public static extern int QEADInitialize([MarshalAs(UnmanagedType.LPStr)] string logPath);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADUninitialize")]
    public static extern void QEADUninitialize();

    /// <summary>
    /// Returns an opaque handle that the per-device calls below, such as the volume calls and
    /// QEADCloseAudioDevice, take as hDevice.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADOpenAudioDevice")]
    public static extern nint QEADOpenAudioDevice([MarshalAs(UnmanagedType.LPWStr)] string deviceID);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADOpenDefaultPlayback")]
    public static extern nint QEADOpenDefaultPlayback();

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADOpenDefaultCapture")]
    public static extern nint QEADOpenDefaultCapture();

    /// <summary>
    /// The callback table goes by read-only reference through "in", and context is an opaque
    /// pointer-sized value handed across unchanged.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADRegisterAudioCallback")]
    public static extern int QEADRegisterAudioCallback(nint hDevice, in DEVICE_CALLBACKS pCallbacks, nint context);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADUnregisterAudioCallback")]
    public static extern int QEADUnregisterAudioCallback(nint hDevice);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADSetVolume")]
    public static extern int QEADSetVolume(nint hDevice, float volume);

    /// <summary>
    /// The volume is written back through "out", so the float means nothing unless the returned
    /// status is checked first.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADGetVolume")]
    public static extern int QEADGetVolume(nint hDevice, out float volume);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADGetVolumeDB")]
    public static extern int QEADGetVolumeDB(nint hDevice, out float volumeDB);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADSetVolumeDB")]
    public static extern int QEADSetVolumeDB(nint hDevice, float volumeDB);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADGetLevel")]
    public static extern int QEADGetLevel(nint hDevice, out float level);

    /// <summary>
    /// Takes an int rather than a bool to match the native 4-byte flag, so pass HM_TRUE or
    /// HM_FALSE.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADSetMute")]
    public static extern int QEADSetMute(nint hDevice, int bMuted);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADGetMute")]
    public static extern int QEADGetMute(nint hDevice, out int bMuted);

    /// <summary>
    /// The format struct's layout must match the native definition exactly, because it is filled in
    /// by reference here and read by reference in the setter below.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADGetDefaultFormat")]
    public static extern int QEADGetDefaultFormat(nint hDevice, out AUDIO_DEVICE_FORMAT audioFormat);
    
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADSetDefaultFormat")]
    public static extern int QEADSetDefaultFormat(nint hDevice, in AUDIO_DEVICE_FORMAT audioFormat);
    
    /// <summary>
    /// Returns a raw pointer, not a string. Converting it, and deciding what becomes of the memory
    /// behind it, is left to the caller.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADGetFriendlyName")]
    public static extern nint QEADGetFriendlyName(nint hDevice);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADIsDefaultDevice")]
    public static extern int QEADIsDefaultDevice(nint hDevice);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADSetAsDefaultDevice")]
    public static extern int QEADSetAsDefaultDevice(nint hDevice, QEDefaultDeviceType type);

    /// <summary>
    /// Counterpart to the open calls. The handle passed in is the one an open call returned.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADCloseAudioDevice")]
    public static extern int QEADCloseAudioDevice(nint hDevice);

    /// <summary>
    /// Combines a device ID, a file path, a callback table and a context, and returns a handle used
    /// by the pause, resume and stop calls that follow.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADStartPlaybackFile")]
    public static extern nint QEADStartPlaybackFile(
        [MarshalAs(UnmanagedType.LPWStr)] string deviceID,
        [MarshalAs(UnmanagedType.LPWStr)] string audioFile,
        in AUDIO_CALLBACKS pCallbacks,
        nint context);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADPausePlaybackFile")]
    public static extern int QEADPausePlaybackFile(nint hPlayback);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADResumePlaybackFile")]
    public static extern int QEADResumePlaybackFile(nint hPlayback);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADStopPlaybackFile")]
    public static extern int QEADStopPlaybackFile(nint hPlayback);
    
    /// <summary>
    /// Sets up a session for writing buffers, using a sample format, channel count, sample rate and
    /// buffer duration passed by value, and returns its handle.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADStartPlayback")]
    public static extern nint QEADStartPlayback(
        [MarshalAs(UnmanagedType.LPWStr)] string deviceID,
        QEAudioFormat format,
        uint channelCount,
        uint sampleRate,
        uint bufferDuration);

    /// <summary>
    /// Both arguments are ref, so native code reads the requested frame count and can write back a
    /// buffer address and a changed count. The caller must use the count that comes back.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADLockWrite")]
    public static extern int QEADLockWrite(
        nint hPlayback,
        ref nint ppBuffer,
        ref uint pNumFramesRequested);

    /// <summary>
    /// Takes the number of frames actually written, which may be smaller than the count
    /// QEADLockWrite returned.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADUnlockWrite")]
    public static extern int QEADUnlockWrite(nint hPlayback, uint numFramesWritten);

    /// <summary>
    /// Unlike QEADRead, the frame count goes by value here, so nothing reports how many frames were
    /// taken beyond the status.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADWrite")]
    public static extern int QEADWrite(nint hPlayback, nint pBuffer, uint numFramesRequested);

    /// <summary>
    /// Declared separately from QEADStopPlayback, which allows a two-step shutdown on the same
    /// handle.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADPreStopPlayback")]
    public static extern int QEADPreStopPlayback(nint hPlayback);
    
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADStopPlayback")]
    public static extern int QEADStopPlayback(nint hPlayback);

    /// <summary>
    /// The file-recording calls mirror the file-playback ones. Their handle parameter keeps the
    /// name hPlayback.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADStartRecordFile")]
    public static extern nint QEADStartRecordFile(
        [MarshalAs(UnmanagedType.LPWStr)] string deviceID,
        [MarshalAs(UnmanagedType.LPWStr)] string audioFile,
        in AUDIO_CALLBACKS pCallbacks,
        nint context);

    /// <summary>
    /// Same as QEADStartRecordFile, but also passes an explicit format, channel count, sample rate
    /// and buffer duration.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADStartRecordFileWithFormat")]
    public static extern nint QEADStartRecordFileWithFormat(
        [MarshalAs(UnmanagedType.LPWStr)] string deviceID,
        [MarshalAs(UnmanagedType.LPWStr)] string audioFile,
        QEAudioFormat format,
        uint channelCount,
        uint sampleRate,
        uint bufferDuration,
        in AUDIO_CALLBACKS pCallbacks,
        nint context);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADPauseRecordFile")]
    public static extern int QEADPauseRecordFile(nint hPlayback);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADResumeRecordFile")]
    public static extern int QEADResumeRecordFile(nint hPlayback);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADStopRecordFile")]
    public static extern int QEADStopRecordFile(nint hPlayback);
    
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADStartRecord")]
    public static extern nint QEADStartRecord(
        [MarshalAs(UnmanagedType.LPWStr)] string deviceID,
        QEAudioFormat format,
        uint channelCount,
        uint sampleRate,
        uint bufferDuration);

    /// <summary>
    /// As with QEADLockWrite, the pointer and the frame count are in/out, so the count on return
    /// says how many frames the buffer holds.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADLockRead")]
    public static extern int QEADLockRead(
        nint hPlayback,
        ref nint ppBuffer,
        ref uint pNumFramesToRead);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADUnlockRead")]
    public static extern int QEADUnlockRead(nint hPlayback, uint numFramesRead);

    /// <summary>
    /// The count is ref here, so native code can report fewer frames than the caller asked for.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADRead")]
    public static extern int QEADRead(nint hPlayback, nint pBuffer, ref uint pNumFramesToRead);

    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADPreStopRecord")]
    public static extern int QEADPreStopRecord(nint hPlayback);
    
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall, EntryPoint = "QEADStopRecord")]
    public static extern int QEADStopRecord(nint hPlayback);
}

/// <summary>
/// Public wrapper that turns the library's int status into a bool and hides the raw API class.
/// </summary>
public class Global
{
    /// <summary>
    /// AggressiveInlining only asks the JIT to inline this thin forwarder. It does not change what
    /// the method does.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Initialize(string logPath)
    {
        // Only HM_FALSE counts as failure: a result of 0 gives false, while 1, or any other
        // nonzero value such as -1, gives true.
        return API.QEADInitialize(logPath) != API.HM_FALSE;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Uninitialize()
    {
        // The native call returns nothing, so a caller cannot tell whether shutdown succeeded.
        API.QEADUninitialize();
    }
}
