/*
 * Crash handler callback table whose stdcall delegate receives a context pointer, the crash info
 * and the dump file path, both strings marshalled from UTF-16.
 */
using QEDUMP;
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

namespace QEDUMP
{
    internal struct QE_CRASH_HANDLER_CALLBACKS
    {
        public QECHOnCrashed OnCrashed;
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    unsafe internal delegate void QECHOnCrashed(IntPtr context, [MarshalAs(UnmanagedType.LPWStr)] string crashInfo , [MarshalAs(UnmanagedType.LPWStr)] string dumpFilePath);
}
