/*
 * Delegate type for FFT updates; the QEFFT value passes by read-only reference.
 */
using System.Runtime.CompilerServices;
using QESE;

namespace QECommon.Feature
{
    public delegate void AudioFFTChanged(in QEFFT value);  
}
