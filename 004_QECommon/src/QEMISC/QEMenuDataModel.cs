/*
 * Pack = 1 interop layouts: a menu item with a numeric ID and a UTF-16 text pointer, and an RGBA
 * color stored as four ints.
 */
using System;
using System.Runtime.InteropServices;

namespace QEMISC
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MENU_ACTION_ITEM
    {
        public UInt32 ID;
        [MarshalAs(UnmanagedType.LPWStr)]
        public String Text;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct COLOR
    {
        public int Red;
        public int Green;
        public int Blue;
        public int Alpha;
    }
}
