/*
 * Wraps the native EQ library: Global initializes and releases it, and EqCurve asks it to compute
 * an equalizer response curve. GetEqCurve sizes two unmanaged float buffers from the band and span
 * counts, lets native code fill them with X and Y values, copies them into managed arrays and
 * frees the buffers.
 */
using System;
using System.Runtime.InteropServices;
using QECommon;
using QEDebug;
using System.Runtime.CompilerServices;

namespace QEEC
{
    public class Global
    {
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        static public bool Initialize( string logPath )
        {
            // Only HM_FALSE counts as failure; any other native return is success.
            return API.QEECInitialize( logPath ) != API.HM_FALSE;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        static public void Uninitialize()
        {
            API.QEECUninitialize();
        }
    }

    public class EqCurve
    {
        public enum QE_DSP_TYPE
        {
            QE_DSP_AERENDER,
            QE_DSP_AECAPTURE,
            QE_DSP_HXRENDER,
        };

        const int SAMPLE_FREQ = 48000;   // 系统默认采样频率48kHz

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        public EQ_REAL_CURVE GetEqCurve( in QECommon.EQUALIZER_DATA eqData, int spanCount, int sampleFreq = SAMPLE_FREQ, QE_DSP_TYPE algorithm = QE_DSP_TYPE.QE_DSP_AERENDER )
        {
            int bandCount = ( int )eqData.BandCount;
            // For example, 10 bands with 4 spans gives 4 * (10 - 1) + 10 = 46 points, so each
            // buffer holds 46 * 4 = 184 bytes of 4-byte floats.
            int curvePointsCount = GetCurvePointCount( bandCount, spanCount );
            IntPtr curvePointsX = Marshal.AllocHGlobal( curvePointsCount * 4 );
            IntPtr curvePointsY = Marshal.AllocHGlobal( curvePointsCount * 4 );
            QEDebug.QE.Verify( API.QEECGetEQCurve( eqData.BandData, curvePointsX, curvePointsY, bandCount, curvePointsCount,
                spanCount, sampleFreq, algorithm ) != API.HM_FALSE );

            EQ_REAL_CURVE eqCurve;
            eqCurve.axisX = new float[curvePointsCount];
            eqCurve.axisY = new float[curvePointsCount];
            for ( int i = 0; i < curvePointsCount; i++ )
            {
                eqCurve.axisX[i] = Marshal.PtrToStructure<float>( curvePointsX );
                eqCurve.axisY[i] = Marshal.PtrToStructure<float>( curvePointsY );
                curvePointsX += 4;
                curvePointsY += 4;
            }
            // Both cursors move back to the start of their blocks, because FreeHGlobal must
            // receive the address AllocHGlobal returned.
            curvePointsX -= curvePointsCount * 4;
            curvePointsY -= curvePointsCount * 4;
            Marshal.FreeHGlobal( curvePointsX );
            Marshal.FreeHGlobal( curvePointsY );
            return eqCurve;
        }

        private int GetCurvePointCount( int bandCount, int spanCount )
        {
            // The formula counts one point per band plus spanCount points in each of the bandCount
            // - 1 gaps between adjacent bands.
            return ( spanCount * ( bandCount - 1 ) + bandCount );
        }
    }
}
