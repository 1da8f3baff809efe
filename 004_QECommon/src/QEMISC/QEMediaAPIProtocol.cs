/*
 * Media key and mouse click kinds numbered from zero, plus a screen color picker callback table
 * with one delegate per outcome: picked or cancelled.
 */
using System;
using System.Runtime.InteropServices;

namespace QEMISC
{
    public enum MediaKeyType
    {
        MEDIA_PLAY_PAUSE,
        MEDIA_NEXT,
        MEDIA_PREVIOUS,
        MEDIA_VOLUME_UP,
        MEDIA_VOLUME_DOWN,
        MEDIA_MUTE,
    }

    public enum MouseClickType
    {
        MOUSE_CLICK,
        MOUSE_DOUBLE_CLICK,
    }

    internal unsafe struct SCREEN_COLOR_PICKER_CALLBACKS
    {
        public OnColorPicked OnColorPicked;
        public OnCancelled OnCancelled;
    }

    /// <summary>
    /// The picked color arrives as an untyped pointer that the handler must read itself.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    unsafe internal delegate void OnColorPicked(IntPtr context, IntPtr color);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    unsafe internal delegate void OnCancelled(IntPtr context);
}
