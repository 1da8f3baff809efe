/*
 * Tray callbacks: activation passes the click kind and a RECT frame by value, and an action passes
 * a numeric id; both are stdcall and take the context first.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Policy;

namespace QEMISC
{
    public struct TRAY_CALLBACKS
    {
        public OnTrayActive OnTrayActive;
        public OnTrayAction OnTrayAction;
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnTrayActive(IntPtr context, MouseClickType type, RECT frame);
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnTrayAction(IntPtr context, uint id);
}
