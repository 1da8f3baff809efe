/*
 * Declares the audio device interop types. It holds public delegates for managed event handlers
 * and StdCall delegates that native code calls back with an opaque context pointer. It also holds
 * the sample-format and default-device-role enums and the structs for a device format and grouped
 * callback delegates. Nothing here runs; these types only fix signatures and layouts.
 */
using System.Runtime.InteropServices;

namespace QEAD
{
    public delegate void OnVolumeDelegate(float data);
    public delegate void OnMuteDelegate(bool data);
    public delegate void OnPropertyValueDelegate();
    public delegate void OnDeviceFormatChangedDelegate();
    public delegate void OnDefaultDeviceChangedDelegate(bool bDefault);
    public delegate void OnAudioCallBacksDelegate(uint data);

    /// <summary>
    /// Each native callback takes a context pointer first and then its value. These delegates stay
    /// internal, while the public ones above carry only the value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void OnPlaybackFinish(nint context, uint data);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void OnRecordFinish(nint context, uint data);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void OnVolumeChanged(nint context, float data);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void OnMuteChanged(nint context, bool data);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void OnPropertyValueChanged(nint context);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void OnDeviceFormatChanged(nint context);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)] internal delegate void OnDefaultDeviceChanged(nint context, int bDefault); // 0 - false, not null - true

    public enum QEDefaultDeviceType
    {
        QE_CONSOLE,
        QE_MULTIMEDIA,
        QE_COMULICATION,
    }
    /// <summary>
    /// Values 1 through 5 are the usable formats, named by sample type and little-endian order.
    /// </summary>
    public enum QEAudioFormat : int
    {
        QEAF_FIRST	= 0,//Invalid
        QEAF_S8_LE	= 1,
        QEAF_S16_LE	= 2,
        QEAF_S24_LE	= 3,
        QEAF_S32_LE	= 4,
        QEAF_FLOAT_LE = 5,

        /// <summary>
        /// This is a sentinel one past the last format, so a valid value v satisfies QEAF_FIRST
        /// &lt; v &lt; QEAF_LAST.
        /// </summary>
        QEAF_LAST	= 6
    }
    // Callbacks line.
    // Clients using file-path interfaces is called.
    internal struct AUDIO_CALLBACKS
    {
        public OnPlaybackFinish OnPlaybackFinish;
        public OnRecordFinish OnRecordFinish;
    }

    // audio device format.
    public struct AUDIO_DEVICE_FORMAT
    {
        public uint ChannelNum;
        public uint SampleRate;
        public uint AvgBytesPerSec;// Do nothing for QE_SetAudioDeviceFormat
        public uint BlockAlign;	// Do nothing for QE_SetAudioDeviceFormat
        public uint BitsPerSample;
    }

    // callback gather.
    internal struct DEVICE_CALLBACKS
    {
        /// <summary>
        /// Delegate fields are marshalled to native code as function pointers. These stay callable
        /// only while the delegate objects remain reachable.
        /// </summary>
        public OnMuteChanged OnMuteChanged;
        public OnVolumeChanged OnVolumeChanged;
        public OnDeviceFormatChanged OnDeviceFormatChanged;
        public OnPropertyValueChanged OnPropertyValueChanged;
        public OnDefaultDeviceChanged OnDefaultDeviceChanged;
    }
}
