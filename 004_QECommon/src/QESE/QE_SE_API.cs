/*
 * Declares the interop types for a sound-effect layer. A processor table holds three Cdecl
 * delegates: begin with input and output formats, process a data pointer, and end. A parameter-ID
 * enum is split into numbered blocks per effect family, so a family can be recognised by range.
 * Callback delegates carry spectrum and FFT data. Sequential structs carry plugin paths and effect
 * settings to unmanaged code.
 */
using System;
using System.Runtime.InteropServices;

namespace QESE
{
    /// <summary>
    /// Both formats are passed by read-only reference, so the callee gets pointers to the caller's
    /// structs rather than copies.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int QESEBeginProcess(nint context, in QE_SOUND_EFFECT_FORMAT inputFormat, in QE_SOUND_EFFECT_FORMAT outputFormat);
    /// <summary>
    /// pInputData is passed by in, so the callee receives the address of the input pointer, while
    /// pOutputData is passed as the pointer itself.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate int QESEProcess(nint context, in nint pInputData, nint pOutputData);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void QEEEndProcess(nint context);
    [StructLayout(LayoutKind.Sequential)]
    internal unsafe struct QE_SOUND_EFFECT_PROCESSOR
    {
        public QESEBeginProcess BeginProcess;
        public QESEProcess Process;
        public QEEEndProcess EndProcess;
    };

    public enum QESoundEffectParam
    {
        QESEP_EQ_FIRST = 100,
        QESEP_EQ_ALLBAND = QESEP_EQ_FIRST,
        QESEP_EQ_BAND1 = QESEP_EQ_FIRST + 1,
        QESEP_EQ_BAND2 = QESEP_EQ_FIRST + 2,
        QESEP_EQ_BAND3 = QESEP_EQ_FIRST + 3,
        QESEP_EQ_BAND4 = QESEP_EQ_FIRST + 4,
        QESEP_EQ_BAND5 = QESEP_EQ_FIRST + 5,
        QESEP_EQ_BAND6 = QESEP_EQ_FIRST + 6,
        QESEP_EQ_BAND7 = QESEP_EQ_FIRST + 7,
        QESEP_EQ_BAND8 = QESEP_EQ_FIRST + 8,
        QESEP_EQ_BAND9 = QESEP_EQ_FIRST + 9,
        QESEP_EQ_BAND10 = QESEP_EQ_FIRST + 10,
        QESEP_EQ_BANDMAX = QESEP_EQ_FIRST + 11,
        /// <summary>
        /// ALL_BAND_COUNT is 111 − 100 = 11, counting ALLBAND plus the ten numbered bands.
        /// </summary>
        ALL_BAND_COUNT = QESEP_EQ_BANDMAX - QESEP_EQ_FIRST,
        /// <summary>
        /// These are derived from the count rather than from QESEP_EQ_FIRST, so SPECIAL is 12,
        /// LOW_SHELF 13 and QESEP_EQ_LAST 14, all outside the 100-based range.
        /// </summary>
        QESEP_EQ_SPECIAL = ALL_BAND_COUNT + 1, //11
        QESEP_EQ_LOW_SHELF = ALL_BAND_COUNT + 2, //12
        QESEP_EQ_LAST = QESEP_EQ_LOW_SHELF + 1,

        QESEP_AE_SPK_DSP_FIRST = 200,
        QESEP_AE_SPK_DSP_MODE = QESEP_AE_SPK_DSP_FIRST,
        /// <summary>
        /// Unassigned members count up from the block start, so SCENE is 201, HEAD_TRACKING_DATA
        /// 202 and LAST 203; LAST − FIRST gives the member count.
        /// </summary>
        QESEP_AE_SPK_DSP_SCENE,
        QESEP_AE_SPK_DSP_HEAD_TRACKING_DATA,
        QESEP_AE_SPK_DSP_LAST,

        QESEP_HX_SPK_DSP_FIRST = 300,
        QESEP_HX_SPK_DSP_MODE = QESEP_HX_SPK_DSP_FIRST,
        QESEP_HX_SPK_DSP_HEAD_SIZE,
        QESEP_HX_SPK_DSP_ROOM_TYPE,
        QESEP_HX_SPK_DSP_HEAD_TRACKING_DATA,
        QESEP_HX_SPK_DSP_CALIBRATION_USAGE,
        QESEP_HX_SPK_DSP_CALIBRATION_DATA,
        QESEP_HX_SPK_DSP_LAST,

        QESEP_AE_MIC_DSP_FIRST = 400,
        QESEP_AE_MIC_DSP_MODE = QESEP_AE_MIC_DSP_FIRST,
        /// <summary>
        /// This block runs 400 to 404, with QESEP_AE_MIC_DSP_LAST at 405; inserting a member shifts
        /// every later value.
        /// </summary>
        QESEP_AE_MIC_DSP_GATE_THRESHOLD,

        // Redcution level for noise gate
        QESEP_AE_MIC_DSP_REDUCTION_LEVEL,
        QESEP_AE_MIC_DSP_SYSTEM_VOLUME,
        // AINR level for noise gate
        QESEP_AE_MIC_DSP_AINR_LEVEL,
        QESEP_AE_MIC_DSP_LAST,

        QESEP_AE_SPK_SPECTRUM_FIRST = 500,
        QESEP_AE_SPK_SPECTRUM = QESEP_AE_SPK_SPECTRUM_FIRST,
        QESEP_AE_SPK_SPECTRUM_LAST,

        QESEP_AE_FOOT_STEP_FIRST = 600,
        QESEP_AE_FOOT_STEP_ENABLE = QESEP_AE_FOOT_STEP_FIRST,
        QESEP_AE_FOOT_STEP_GAME_TYPE,
        QESEP_AE_FOOT_STEP_PERCENT,
        QESEP_AE_FOOT_STEP_LAST,

        QESEP_FFT_FIRST = 700,
        QESEP_FFT_CHANNEL = QESEP_FFT_FIRST,
        QESEP_FFT_SENSITIVITY,
        QESEP_FFT_LAST,
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void OnSpectrumChanged(in AUDIO_SPECTRUM spectrum);

    /// <summary>
    /// Unlike OnSpectrumChanged, this takes a context first and receives the spectrum by value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void QESpectrum(nint context, AUDIO_SPECTRUM spectrum);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct VSP_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string PluginPath;
    };

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void OnFFTDataChanged(in QEFFT fft);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void QEFFTCallback(nint context, in QEFFT fft);

    /// <summary>
    /// FFT_CHANNEL_ALL is its own bit (1), not LEFT | RIGHT (6), so a test for both channels must
    /// check each bit.
    /// </summary>
    [Flags]
    public enum FFTChannelType
    {
        FFT_CHANNEL_NONE = 0,
        FFT_CHANNEL_ALL = 1,
        FFT_CHANNEL_LEFT = 2,
        FFT_CHANNEL_RIGHT = 4,
    }

    /// <summary>
    /// The 65536-byte array is laid out inline; the marshaller rejects an array whose length
    /// differs from SizeConst.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct HX_CALIBRATION_DATA
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64 * 1024)]
        public byte[] data;
    }

    public enum HXSpatialMode
    {
        MODE_BYPASS = 0,
        MODE_STATIC_SURROUND = 1,
        MODE_DYNAMIC_SURROUND = 2,
        MODE_DTS_SURROUND = 3,
    }

    /// <summary>
    /// CharSet.Unicode makes PluginPath 256 UTF-16 characters inline, one of them the terminator.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct HX_SPATIAL_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string PluginPath;
        public HXSpatialMode HXType;
        public QECommon.HX_HEAD_SIZE_DATA HeadSize;
        public QECommon.HX_ROOM_TYPE RoomType;
    };

    public enum AESpkSpatialAudioScene
    {
        SCENE_MUSIC,
        SCENE_MOVIE,
        SCENE_GAME
    };
    public enum AESpkSpatialMode
    {
        MODE_BYPASS, MODE_STATIC_SURROUND, MODE_DYNAMIC_SURROUND,
    };

    /// <summary>
    /// With no CharSet given, ByValTStr uses the default ANSI encoding here, unlike the Unicode
    /// VSP_INFO and HX_SPATIAL_INFO.
    /// </summary>
    public struct AE_FOOT_STEP_INFO
    {
        public AE_FOOT_STEP_GAME_TYPE GameType;
        public int bEnable;
        public uint Percent;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string PluginPath;
    };

    public struct AE_LIMITER_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string PluginPath;
    };
}
