/*
 * Declares the plumbing for audio-device callbacks: public delegates for managed listeners, the
 * sample formats, the default-device roles, and Cdecl delegates that are packed into callback
 * tables for native code. Each native delegate mirrors a public one and adds a leading context
 * pointer.
 */
using System.Runtime.InteropServices;

namespace QEAD;

public delegate void OnAudioCallBacksDelegate(uint data);
public delegate void OnDefaultDeviceChangedDelegate(bool bDefault);
public delegate void OnDeviceFormatChangedDelegate();
public delegate void OnMuteDelegate(bool data);
public delegate void OnPropertyValueDelegate();
public delegate void OnVolumeDelegate(float data);

/// <summary>
/// The real formats are 1 to 5; QEAF_FIRST (0) and QEAF_LAST (6) mark either end of that range.
/// </summary>
public enum QEAudioFormat
{
    QEAF_FIRST = 0,
    QEAF_S8_LE = 1,
    QEAF_S16_LE = 2,
    QEAF_S24_LE = 3,
    QEAF_S32_LE = 4,
    QEAF_FLOAT_LE = 5,
    QEAF_LAST = 6
}

public struct AUDIO_DEVICE_FORMAT
{
    public uint ChannelNum;
    public uint SampleRate;
    public uint AvgBytesPerSec;
    public uint BlockAlign;
    public uint BitsPerSample;
}

public enum QEDefaultDeviceType
{
    QE_CONSOLE = 0,
    QE_MULTIMEDIA = 1,
    QE_COMULICATION = 2
}

/// <summary>
/// Sequential layout keeps the fields in declaration order for the native reader. The empty primary
/// constructor makes new run the null! initializers, so each slot needs a delegate before the table
/// is passed.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct DEVICE_CALLBACKS()
{
    public OnMuteChanged OnMuteChanged = null!;
    public OnVolumeChanged OnVolumeChanged = null!;
    public OnDeviceFormatChanged OnDeviceFormatChanged = null!;
    public OnPropertyValueChanged OnPropertyValueChanged = null!;
    public OnDefaultDeviceChanged OnDefaultDeviceChanged = null!;
};

[StructLayout(LayoutKind.Sequential)]
internal struct AUDIO_CALLBACKS()
{
    public OnPlaybackFinish OnPlaybackFinish = null!;
    public OnRecordFinish OnRecordFinish = null!;
};

/// <summary>
/// Cdecl matches the native calling convention. A delegate passed as a function pointer must stay
/// referenced while native code may call it, or the collector can free it.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void OnMuteChanged(nint context, bool data);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void OnVolumeChanged(nint context, float data);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void OnDeviceFormatChanged(nint context);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void OnPropertyValueChanged(nint context);
/// <summary>
/// The native form carries an int where OnDefaultDeviceChangedDelegate takes a bool.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void OnDefaultDeviceChanged(nint context, int bDefault);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void OnPlaybackFinish(nint context, uint data);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void OnRecordFinish(nint context, uint data);
