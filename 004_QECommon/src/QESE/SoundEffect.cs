/*
 * Declares the managed side of the native SoundEffect library: value structs that are handed by
 * reference or marshalled into native calls, and an API class of P/Invoke entry points. The
 * HSOUNDEFFECT handle returned by QESEStartService is the type annotated on the signalProcessor
 * parameter of several QESECreate* calls, each of which returns a handle for one effect. Effect
 * handles are switched with QESEEnableEffect, tuned with QESESetEffectParam and released with
 * QESEDestroySoundEffect. Structs holding arrays allocate them in their parameterless constructors
 * at exactly the length their MarshalAs SizeConst declares, because a default-initialized struct
 * leaves those arrays null.
 */
using QEDebug;
using System;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
namespace QESE
{
    using HRESULT = System.Int32;
    using static QECommon.ClassConvert;
    using HANDLE = System.IntPtr;
    using FileTS = System.UInt64;
    using BYTE = QECommon.BYTE;

    /// <summary>
    /// Channel count, sample rate and block size of an audio stream; the explicit parameterless
    /// constructor zeroes all three, which gives the same result as default.
    /// </summary>
    internal struct QE_SOUND_EFFECT_FORMAT
    {
        public UInt32 ChannelCount;
        public UInt32 SampleRate;
        public UInt32 BlockSize;

        public QE_SOUND_EFFECT_FORMAT()
        {
            ChannelCount = 0;
            SampleRate = 0;
            BlockSize = 0;
        }
    }

    /// <summary>
    /// Packs microphone DSP switches into the single bitmask Mode. The first four constants match
    /// the bit numbers in the list below; the constructor computes its shifts directly and does not
    /// read them.
    /// </summary>
    public struct AE_MIC_DSP_MODE
    {
        //
        // Bit Definition
        // Bit0: NoiseGate enable flag
        // Bit1: NoiseReduction enable flag
        // Bit2: AI NoiseReduction enable flag
        // Bit8: MIC DRC enable flag
        public const int MIC_DSP_MODE_NOISE_GATE = 0;
        public const int MIC_DSP_MODE_NOISE_REDUCTION = 1;
        public const int MIC_DSP_MODE_AI_NR = 2;
        public const int MIC_DSP_MODE_NOISE_AGC = 8;
        public const int MIC_DSP_MODE_HMPP_EQ = 12;

        public AE_MIC_DSP_MODE(Boolean bDRCEnable,
            Boolean bNoiseGateEnable = false,
            Boolean bNoiseReductionEnable = false,
            Boolean bAINR = false)
        {

            // Each flag is converted by BYTE.Convert and shifted to its bit, with DRC always
            // shifted by 8. With bAINR set, the noise-reduction flag is shifted by 2 instead of 1,
            // so bit 1 stays clear. For example, if true converts to 1, then DRC, gate and
            // reduction all true give 1|4|256 = 261 with bAINR and 1|2|256 = 259 without it.
            Mode = bAINR ?
                (UInt32)(BYTE.Convert(bNoiseGateEnable) | (BYTE.Convert(bNoiseReductionEnable) << 2) | (BYTE.Convert(bDRCEnable) << 8)) :
                (UInt32)(BYTE.Convert(bNoiseGateEnable) | (BYTE.Convert(bNoiseReductionEnable) << 1) | (BYTE.Convert(bDRCEnable) << 8)); ;
        }

        public UInt32 Mode { get; }
        /// <summary>
        /// Bypass means that no flag bit is set. default(AE_MIC_DSP_MODE) also has Mode 0, so it
        /// counts as bypass.
        /// </summary>
        public Boolean IsModeByPass()
        {
            return Mode == 0;
        }
    }

    /// <summary>
    /// One FFT frame, marshalled with Datas inline as FFT_DATA_SIZE floats. JsonInclude makes
    /// System.Text.Json serialize these public fields, which it skips by default.
    /// </summary>
    public struct QEFFT
    {
        /* FFT_CHANNEL_TYPE */
        [JsonInclude]
        public FFTChannelType ChannelType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)FFTBand.FFT_DATA_SIZE)]
        [JsonInclude]
        public float[] Datas;

        [JsonInclude]
        public float Energy;

        /// <summary>
        /// default(QEFFT) skips this constructor and leaves Datas null, so only new QEFFT() yields
        /// an array at the marshalled length.
        /// </summary>
        public QEFFT()
        {
            ChannelType = FFTChannelType.FFT_CHANNEL_NONE;
            Energy = 0;
            Datas = new float[(int)FFTBand.FFT_DATA_SIZE];
        }
    }

    public struct AE_MIC_DSP_GATE_THRESHOLD
    {
        public float Threshold; // dBFs

        /// <summary>
        /// The default gate threshold is -70 dBFS. Neither constructor range-checks its value.
        /// </summary>
        public AE_MIC_DSP_GATE_THRESHOLD() { Threshold = -70.0f; }
        public AE_MIC_DSP_GATE_THRESHOLD(float value) { Threshold = value; }
    };

    public struct AE_MIC_DSP_REDUCTION_LEVEL
    {
        public float Level; // 0.0 ~ 1.0f

        /// <summary>
        /// The default level is 0.2. Neither constructor clamps its value to the 0.0 to 1.0 range
        /// noted on the field.
        /// </summary>
        public AE_MIC_DSP_REDUCTION_LEVEL() { Level = 0.2f; }
        public AE_MIC_DSP_REDUCTION_LEVEL(float value) { Level = value; }
    };

    public struct AE_MIC_DSP_AINR_LEVEL
    {
        /// <summary>
        /// Members take the implicit values HIGH = 0, MEDIUM = 1 and LOW = 2.
        /// </summary>
        public enum AINR_LEVEL
        {
            AINR_LEVEL_HIGH,
            AINR_LEVEL_MEDIUM,
            AINR_LEVEL_LOW,
        };

        private AINR_LEVEL Level;

        public AE_MIC_DSP_AINR_LEVEL(AINR_LEVEL level)
        {
            Level = level;
        }

        /// <summary>
        /// The parameterless constructor picks LOW, whereas default(AE_MIC_DSP_AINR_LEVEL) holds 0,
        /// which is HIGH.
        /// </summary>
        public AE_MIC_DSP_AINR_LEVEL()
        {
            Level = AINR_LEVEL.AINR_LEVEL_LOW;
        }

        /// <summary>
        /// Maps the shared NoiseReductionLevel by name. Level is set to HIGH first, so for an
        /// unlisted value it still holds HIGH if QE.Verify(false) returns.
        /// </summary>
        public AE_MIC_DSP_AINR_LEVEL(QECommon.NoiseReductionLevel level)
        {
            Level = AINR_LEVEL.AINR_LEVEL_HIGH;

            switch (level)
            {
                case QECommon.NoiseReductionLevel.LOW: Level = AINR_LEVEL.AINR_LEVEL_LOW; break;
                case QECommon.NoiseReductionLevel.MEDIUM: Level = AINR_LEVEL.AINR_LEVEL_MEDIUM; break;
                case QECommon.NoiseReductionLevel.HIGH: Level = AINR_LEVEL.AINR_LEVEL_HIGH; break;
                default: QE.Verify(false); break;
            }
        }
    };

    public struct AE_MIC_DSP_SYS_VOL
    {
        public float Volume; // dBFs

        /// <summary>
        /// The default system volume is -73 dBFS.
        /// </summary>
        public AE_MIC_DSP_SYS_VOL() { Volume = -73.0f; }
        public AE_MIC_DSP_SYS_VOL(float value) { Volume = value; }
    };

    /// <summary>
    /// Spectrum band levels, marshalled inline as AUDIO_SPECTRUM_BAND_NUM floats; as with QEFFT,
    /// only the parameterless constructor allocates Datas.
    /// </summary>
    public struct AUDIO_SPECTRUM
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)ESpectrumBand.AUDIO_SPECTRUM_BAND_NUM)]
        [JsonInclude]
        public float[] Datas;

        public AUDIO_SPECTRUM()
        {
            Datas = new float[(int)ESpectrumBand.AUDIO_SPECTRUM_BAND_NUM];
        }
    };

    /// <summary>
    /// Per-band equalizer values, passed by reference as pBandFreq to both EQ creators alongside a
    /// separate bandCount.
    /// </summary>
    public struct QE_EQ_ALLBAND
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)QESoundEffectParam.ALL_BAND_COUNT)]
        [JsonInclude]
        public float[] Bands;

        /// <summary>
        /// Always allocates ALL_BAND_COUNT slots and copies the input to the front, leaving the
        /// rest zero: 5 values fill indices 0 to 4. A longer input fails Verify, and if execution
        /// continues, Array.Copy throws ArgumentException because the destination is shorter. A
        /// null input throws at bands.Length.
        /// </summary>
        public QE_EQ_ALLBAND(in float[] bands)
        {
            Bands = new float[(int)QESoundEffectParam.ALL_BAND_COUNT];
            QE.Verify(bands.Length <= (int)QESoundEffectParam.ALL_BAND_COUNT);
            Array.Copy(bands, Bands, bands.Length);
        }
    };

    public struct AE_FOOT_STEP_GAME_TYPE
    {
        public UInt32 ID;

        public AE_FOOT_STEP_GAME_TYPE() { ID = 0; }
        public AE_FOOT_STEP_GAME_TYPE(UInt32 id) { ID = id; }
    };

    /// <summary>
    /// Stdcall bindings to the native SoundEffect library. HRESULT results come back as raw Int32
    /// codes, and nothing in this class checks them.
    /// </summary>
    internal class API
    {
        /// <summary>
        /// Values to pass for Int32 BOOL parameters such as bEnabled and bExistDTS.
        /// </summary>
        public const int HM_TRUE = 1;
        public const int HM_FALSE = 0;

        private const string DLL_NAME = "SoundEffect";

        /// <summary>
        /// Log paths are marshalled as ANSI (LPStr), unlike the UTF-16 effect paths and the UTF-8
        /// dump name further down. Service and client each have their own Initialize and
        /// Uninitialize pair.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HRESULT QESEInitialize([MarshalAs(UnmanagedType.LPStr)] String logPath);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QESEUninitialize();

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HRESULT QESEClientInitialize([MarshalAs(UnmanagedType.LPStr)] String logPath);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QESEClientUninitialize();

        /// <summary>
        /// Returns the HSOUNDEFFECT handle that QESEStopService later takes; hService is forwarded
        /// as a raw pointer-sized value.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HANDLE /* HSOUNDEFFECT */ QESEStartService(
            IntPtr /* HSOUNDEFFECTNOTIFY */ hService,
            [MarshalAs(UnmanagedType.LPWStr)] String /* const WCHAR */ audioEffectPath);

        /// <summary>
        /// Because of in, the struct is passed as a pointer to the caller's QE_EQ_ALLBAND, and
        /// bandCount travels as a separate argument next to the fixed-size array.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HANDLE /* HEQFWD */ QESECreateRenderEQ(HANDLE signalProcessor,
            UInt32 bandCount,
            in QE_EQ_ALLBAND pBandFreq);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HANDLE /* HEQFWD */ QESECreateCaptureEQ(HANDLE signalProcessor,
            UInt32 bandCount,
            in QE_EQ_ALLBAND pBandFreq);


        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HANDLE /* HX3D */ QESECreateHX3D(HANDLE /* HSOUNDEFFECT */ signalProcessor,
            in HX_SPATIAL_INFO info);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HANDLE /* HX3DANDDTS */ QESECreateHX3DAndDTS(HANDLE /* HSOUNDEFFECT */ signalProcessor,
            in HX_SPATIAL_INFO info);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HANDLE /* HAEDSP */ QESECreateAEDSP(HANDLE signalProcessor);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HANDLE /* HAEMICDSP */ QESECreateAEMicDSP(HANDLE signalProcessor);

        /// <summary>
        /// The callback delegate becomes a native function pointer that is valid only while the
        /// delegate object stays reachable, so the caller must keep a reference for as long as
        /// native code may invoke it.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HANDLE /* HSPECTRUM */ QESECreateAESpectrum(HANDLE signalProcessor,
            /* [In, Optional] PVOID */ IntPtr context,
            /* [In] pfnQESpectrum */ QESpectrum callback,
            /* [In, Defaults to 100ms] UINT */ UInt32 interval);

        /// <summary>
        /// The same delegate lifetime rule as for QESECreateAESpectrum applies to the callback
        /// here.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HANDLE /* HFFT */ QESECreateFFT(HANDLE signalProcessor,
            /* [In, Optional] PVOID */ IntPtr context,
            /* [In] pfn_QEFFT */ QEFFTCallback callback,
            /* [In, Defaults to 50ms] UINT */ UInt32 interval,
            /* [In, Defaults to 128] UINT */ UInt32 bandCount,
            /* [In, FFT_CHANNEL_TYPE, Defaults to FFT_CHANNEL_LEFT|FFT_CHANNEL_RIGHT|FFT_CHANNEL_CENTER] UINT */  UInt32 channelTypes,
            /* [In, 0.0f ~ 100.0f, default=30.0f] float */ float sensitivity);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HANDLE /* HAELIMITER */ QESECreateAELimiter(HANDLE signalProcessor,
            in AE_LIMITER_INFO info);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HANDLE /* HAEFOOTSTEP */ QESECreateAEFootStep(HANDLE signalProcessor,
            in AE_FOOT_STEP_INFO info);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HANDLE /* HVSP */ QESECreateVSP(HANDLE /* HSOUNDEFFECT */ signalProcessor,
            in VSP_INFO info);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HRESULT QESEEnableEffect(
            HANDLE processor,
            /* BOOL */ Int32 bEnabled);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HRESULT QESESetEffectParam(
            HANDLE processor,
            QESoundEffectParam paramID, IntPtr value);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QESEDestroySoundEffect(HANDLE /* HEFFECTPROCESSOR */ processor);

        /// <summary>
        /// The dump file name is marshalled as a UTF-8 string (LPUTF8Str).
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QESEDumpAudio(HANDLE /* HEFFECTPROCESSOR */ processor,
            [MarshalAs(UnmanagedType.LPUTF8Str)] String dumpFileName);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QESEStopService(HANDLE /* HSOUNDEFFECT */ service);

        /// <summary>
        /// cbDataSize is the byte count of the buffer at pbyData; bExistDTS is an Int32 BOOL, so
        /// pass HM_TRUE or HM_FALSE.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HANDLE /* HSEFFECT */ QESEStartClient(
            HANDLE /* HSOUNDEFFECTCLIENT */ hClient,
            [MarshalAs(UnmanagedType.LPWStr)] String /* const WCHAR */ audioEffectPath,
            UInt32 cbDataSize,
            IntPtr pbyData,
            Int32 bExistDTS);

        /// <summary>
        /// ppAudioEffect is passed by ref, so native code can write into the caller's
        /// QE_SOUND_EFFECT_PROCESSOR.
        /// </summary>
        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern HANDLE /* HSEFFECT */ QESEGetSoundEffect(HANDLE /* HSOUNDEFFECTCLIENT */ hClient, ref QE_SOUND_EFFECT_PROCESSOR ppAudioEffect);

        [DllImport(DLL_NAME, CallingConvention = CallingConvention.StdCall)]
        public static extern void QESEStopClient(HANDLE /* HSOUNDEFFECTCLIENT */ hClient);
    }
}
