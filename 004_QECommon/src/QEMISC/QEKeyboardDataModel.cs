/*
 * Keyboard monitoring types: modifier flags, packed key info layouts with UTF-8 strings, and
 * stdcall callback tables that pass key data as a raw pointer, which the receiver must marshal
 * into a structure itself.
 */
using System;
using System.Runtime.InteropServices;

namespace QEMISC
{
    /// <summary>
    /// Each modifier is its own bit, so Shift plus Control is 3, and checking for one modifier
    /// needs a bitwise AND rather than equality.
    /// </summary>
    [Flags]
    public enum KeyModifier
    {
        None = 0,
        Shift = 1 << 0,
        Control = 1 << 1,
        Alt = 1 << 2,
        Command = 1 << 3,
        CapsLock = 1 << 4,
        Function = 1 << 5
    }

    /// <summary>
    /// Pack = 1 removes padding and Characters is a pointer to a UTF-8 string, so native data must
    /// match this exact field order.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct KEYINFO
    {
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String Characters;
        public KeyModifier Modifiers;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct KEYDETAILINFO
    {
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public String Characters;
        public UInt64 Timestamp;
        public Int32 IsPressed;
    }

    internal struct KEYBOARD_MONITOR_CALLBACKS
    {
        public OnKeyDown OnKeyDown;
    }

    internal struct KEYBOARD_DETAIL_MONITOR_CALLBACKS
    {
        public OnKeyEvent OnKeyEvent;
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal unsafe delegate void OnKeyDown(IntPtr context, IntPtr keyInfo);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    internal unsafe delegate void OnKeyEvent(IntPtr context, IntPtr keyInfo);
}
