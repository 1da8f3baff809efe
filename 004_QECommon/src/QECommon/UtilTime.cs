/*
 * Returns the current time as Unix seconds or milliseconds taken from DateTimeOffset.UtcNow, so
 * the values are UTC-based rather than local.
 */
using System.Runtime.InteropServices;

namespace QECommon;

internal static class UtilTime
{
    [DllImport("/usr/lib/libc.dylib")]
    private static extern int gettimeofday(ref Timeval timeval, IntPtr zero);
    
    public static long GetLoaclTime()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
    
    public static long GetLoaclTimeMilliseconds()
    {
        // Same clock as the seconds method, at millisecond resolution.
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
    
    struct Timeval
    {
        public long tv_sec;
        public int tv_usec;
    }
}
