/*
 * Wraps the native calibration library behind managed types. API holds the raw stdcall P/Invoke
 * entry points. Global exposes the stateless calls and turns native int results into bool.
 * NoiseChecker and Calibrator each own one native handle that stays zero until Create succeeds and
 * goes back to zero after Destory. Every call in between checks the handle with QE.Verify and
 * forwards it, so the order Create, then use, then Destory is required.
 */
using QEDebug;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace QECAL
{
    /// <summary>
    /// Native int results use HM_TRUE and HM_FALSE as booleans. nint results are opaque native
    /// handles, and the wrappers below treat zero as a failed creation.
    /// </summary>
    class API
    {
        public const int HM_TRUE = 1;
        public const int HM_FALSE = 0;
		const string DLL_NAME = "Calibrator";

        /// <summary>
        /// logPath is marshalled as an ANSI string (LPStr), while every file path, directory and
        /// dateTime string below is marshalled as UTF-16 (LPWStr).
        /// </summary>
        [DllImport( DLL_NAME, CallingConvention = CallingConvention.StdCall )]
        public static extern int QECALInitialize( [MarshalAs( UnmanagedType.LPStr )] string? logPath );

        [DllImport( DLL_NAME, CallingConvention = CallingConvention.StdCall )]
        public static extern void QECALUninitialize();

        /// <summary>
        /// bBoth is a native int flag, so GenerateCalWav turns its managed bool into HM_TRUE or
        /// HM_FALSE.
        /// </summary>
        [DllImport( DLL_NAME, CallingConvention = CallingConvention.StdCall )]
        public static extern int QECALGenerateCalWav( [MarshalAs( UnmanagedType.LPWStr )] string? inFilePath, [MarshalAs( UnmanagedType.LPWStr )] string? outFilePath, QEChannelSide side, int bBoth );

        [DllImport( DLL_NAME, CallingConvention = CallingConvention.StdCall )]
        public static extern int QECALCheckTone( uint frequence, double threshold, nint pData, uint size );

        [DllImport( DLL_NAME, CallingConvention = CallingConvention.StdCall )]
        public static extern nint QECALCreateNoiseChecker( float threshold );

        [DllImport( DLL_NAME, CallingConvention = CallingConvention.StdCall )]
        public static extern int QECALCheckNoise( nint hNoiseChecker, nint pData, uint size );

        [DllImport( DLL_NAME, CallingConvention = CallingConvention.StdCall )]
        public static extern void QECALDestoryNoiseChecker( nint hNoiseChecker );

        [DllImport( DLL_NAME, CallingConvention = CallingConvention.StdCall )]
        public static extern nint QECALCreateCalibrator( [MarshalAs( UnmanagedType.LPWStr )] string dateTime, [MarshalAs( UnmanagedType.LPWStr )] string? calDataDirectory, uint frequence );

        [DllImport( DLL_NAME, CallingConvention = CallingConvention.StdCall )]
        public static extern int QECALMeasure( nint hCalibrator, [MarshalAs( UnmanagedType.LPWStr )] string? sampleWavFile, QEChannelSide side );

        [DllImport( DLL_NAME, CallingConvention = CallingConvention.StdCall )]
        public static extern int QECALGenerateCalFile( nint hCalibrator, [MarshalAs( UnmanagedType.LPWStr )] string? filePath );

        [DllImport( DLL_NAME, CallingConvention = CallingConvention.StdCall )]
        public static extern void QECALDestoryCalibrator( nint hCalibrator );
    }

    /// <summary>
    /// Static pass-throughs for the native calls that take no handle.
    /// </summary>
    public class Global
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static bool Initialize( string? logPath )
        {
            // Any nonzero native result counts as success, not only HM_TRUE.
            return API.QECALInitialize( logPath ) != API.HM_FALSE;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static void Uninitialize()
        {
            API.QECALUninitialize();
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static bool GenerateCalWav( string? inFilePath, string? outFilePath, QEChannelSide side, bool bBoth = false )
        {
            return API.QECALGenerateCalWav( inFilePath, outFilePath, side, bBoth ? API.HM_TRUE : API.HM_FALSE ) != API.HM_FALSE;
        }

        /// <summary>
        /// pData and size are passed through unchanged, so the caller keeps the buffer alive and
        /// valid for the length of the call.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public static bool CheckTone( uint frequence, double threshold, nint pData, uint size )
        {
            return API.QECALCheckTone( frequence, threshold, pData, size ) != API.HM_FALSE;
        }
    }

    /// <summary>
    /// Owns at most one native noise checker. No finalizer is declared, so Destory must be called
    /// to release the native object.
    /// </summary>
    public class NoiseChecker
    {
        private nint m_NoiseChecker;

        public NoiseChecker()
        {
            m_NoiseChecker = HQECALIBRATOR.Zero;
        }

        public bool Create( float threshold )
        {
            // Create is allowed only while no handle is held, so a second Create without Destory
            // fails this check instead of overwriting the first handle.
            QE.Verify( m_NoiseChecker == HQECALIBRATOR.Zero );
            m_NoiseChecker = API.QECALCreateNoiseChecker( threshold );
            if ( m_NoiseChecker == HQECALIBRATOR.Zero )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns at once when nothing is held. Resetting the handle to zero afterwards makes
        /// repeated Destory calls do nothing and lets Create run again.
        /// </summary>
        public void Destory()
        {
            if ( m_NoiseChecker == HQECALIBRATOR.Zero )
            {
                return;
            }

            API.QECALDestoryNoiseChecker( m_NoiseChecker );
            m_NoiseChecker = HQECALIBRATOR.Zero;
        }

        public bool CheckNoise( nint pData, uint size )
        {
            QE.Verify( m_NoiseChecker != HQECALIBRATOR.Zero );
            return API.QECALCheckNoise( m_NoiseChecker, pData, size ) != API.HM_FALSE;
        }
    }

    /// <summary>
    /// Owns at most one native calibrator, with the same Create, use, Destory life cycle as
    /// NoiseChecker. Measure takes a sample WAV file for one channel side, and GenerateCalFile
    /// takes an output path.
    /// </summary>
    public class Calibrator
    {
        private nint m_Calibrator;

        public Calibrator()
        {
            m_Calibrator = HQECALIBRATOR.Zero;
        }

        public bool Create( string dataTime, string calDataDirectory, uint frequence )
        {
            QE.Verify( m_Calibrator == HQECALIBRATOR.Zero );
            // The dataTime argument is passed as the native dateTime string.
            m_Calibrator = API.QECALCreateCalibrator( dataTime, calDataDirectory, frequence );
            if ( m_Calibrator == HQECALIBRATOR.Zero )
            {
                return false;
            }

            return true;
        }

        public void Destory()
        {
            if ( m_Calibrator == HQECALIBRATOR.Zero )
            {
                return;
            }

            API.QECALDestoryCalibrator( m_Calibrator );
            m_Calibrator = HQECALIBRATOR.Zero;
        }

        public bool Measure( string sampleWavFile, QEChannelSide side )
        {
            QE.Verify( m_Calibrator != HQECALIBRATOR.Zero );
            return API.QECALMeasure( m_Calibrator, sampleWavFile, side ) != API.HM_FALSE;
        }

        public bool GenerateCalFile( string filePath )
        {
            QE.Verify( m_Calibrator != HQECALIBRATOR.Zero );
            return API.QECALGenerateCalFile( m_Calibrator, filePath ) != API.HM_FALSE;
        }
    }
}
