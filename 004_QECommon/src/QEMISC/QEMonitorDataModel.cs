/*
 * Monitor description with scale, frame and a UTF-16 name in a packed layout, plus a change
 * callback that passes only the context, so any new monitor data must be queried separately.
 */
using System;
using System.Runtime.InteropServices;


namespace QEMISC
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MONITOR
    {
        public double Scale;
        public RECT Frame;
        [MarshalAs(UnmanagedType.LPWStr)]
        public String Name;
    }

    public struct MONITOR_CALLBACKS
    {
        public OnMonitorChanged OnMonitorChanged;
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnMonitorChanged(IntPtr context);
}
