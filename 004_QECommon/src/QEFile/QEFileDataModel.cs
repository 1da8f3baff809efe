/*
 * Native read callback table; OnDataRead receives a context pointer, a data length and a pointer
 * to the data.
 */
using System;
using System.Runtime.InteropServices;

namespace QEFile
{
    public struct DEVICE_CALLBACKS
    {
        public OnDataRead OnDataRead;
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnDataRead(IntPtr context, UInt32 dataLength, IntPtr data);
    
}
