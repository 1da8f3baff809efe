/*
 * Declares the P/Invoke entry points of the native EqCurve library: startup with a log path,
 * shutdown, and a call that takes equalizer band parameters and writes curve points into buffers
 * the caller supplies for X and Y.
 */
using System;
using System.Runtime.InteropServices;

using QECommon;


namespace QEEC
{
    ////  CurvePoints coordination system:
    ////             Y
    ////            ↑
    ////            |
    ////            |
    ////            |
    ////            o----------→X
    ////         Origin
    ////
    ////
    ////  Frequency Response = 20*log10( |H(w)| )
    internal class API
    {
        ////  Const
        public  const   int HM_TRUE         = 1;
        public  const   int HM_FALSE        = 0;

        private const   string  DLL_NAME    = "EqCurve";


        ////  Functions
        [DllImport( DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEECInitialize( [MarshalAs( UnmanagedType.LPStr )] string logPath );
        [DllImport( DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall )]
        public static extern void   QEECUninitialize( );

        /// <summary>
        /// userEQ goes through a custom struct-array marshaler, while curvePointsX and curvePointsY
        /// are raw pointers, so the caller allocates and frees those buffers.
        /// </summary>
        [DllImport( DLL_NAME, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall )]
        public static extern int    QEECGetEQCurve( [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="QECommon.StructArrayMarshaler`1[QECommon.EQUALIZER_PARAMETER]")] EQUALIZER_PARAMETER[] userEQ, IntPtr curvePointsX, IntPtr curvePointsY, int bandCount, int pointCount, int spanCount, int sampleFreq, EqCurve.QE_DSP_TYPE algorithm );
    }
}
