/*
 * Window event callbacks: app close, ready and deactivate take only the context, while the left
 * and right button-down callbacks also receive a POINT. Every handler returns an int to the native
 * caller.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

namespace QEMISC
{
    public struct WINDOW_EVENT_CALLBACKS
    {
        public OnWindowDefaultEvent OnAppClose;
        public OnWindowDefaultEvent OnReady;
        public OnWindowDefaultEvent OnDeactivate;
        public OnWindowMouseEvent OnMouseLeftButtonDown;
        public OnWindowMouseEvent OnMouseRightButtonDown;
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate int OnWindowDefaultEvent(IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate int OnWindowMouseEvent(IntPtr context, POINT point);
}
