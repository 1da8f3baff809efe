/*
 * Global mouse event hooks: a callback table with one stdcall delegate for each button down,
 * button up and wheel direction, each receiving a context pointer and a MOUSE_EVENT_INFO by value.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace QEMISC
{
    /// <summary>
    /// Structs default to sequential layout and every field here is blittable, so this marshals by
    /// value as 16 bytes: an 8-byte timestamp followed by two 4-byte unsigned coordinates.
    /// </summary>
    public struct MOUSE_EVENT_INFO
    {
        public UInt64 Timestamp;
        public UInt32 X;
        public UInt32 Y;
    }

    /// <summary>
    /// The eight delegate types share one signature but are distinct types, so one handler method
    /// can be assigned to several fields, yet a delegate of one type cannot be stored in another
    /// field without wrapping it.
    /// </summary>
    public struct MOUSE_EVENT_CALLBACKS
    {
        public OnMouseLButtionDown OnMouseLButtionDown;
        public OnMouseLButtionUp OnMouseLButtionUp;
        public OnMouseRButtionDown OnMouseRButtionDown;
        public OnMouseRButtionUp OnMouseRButtionUp;
        public OnMouseMButtionDown OnMouseMButtionDown;
        public OnMouseMButtionUp OnMouseMButtionUp;
        public OnMouseWheelUp OnMouseWheelUp;
        public OnMouseWheelDown OnMouseWheelDown;
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnMouseLButtionDown(IntPtr context, MOUSE_EVENT_INFO info);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnMouseLButtionUp(IntPtr context, MOUSE_EVENT_INFO info);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnMouseRButtionDown(IntPtr context, MOUSE_EVENT_INFO info);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnMouseRButtionUp(IntPtr context, MOUSE_EVENT_INFO info);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnMouseMButtionDown(IntPtr context, MOUSE_EVENT_INFO info);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnMouseMButtionUp(IntPtr context, MOUSE_EVENT_INFO info);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnMouseWheelUp(IntPtr context, MOUSE_EVENT_INFO info);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public unsafe delegate void OnMouseWheelDown(IntPtr context, MOUSE_EVENT_INFO info);

}
