/*
 * Carries one device path, up to 259 characters, which the constructor sets.
 */
using System.Runtime.InteropServices;

namespace QECommon.FOTA
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FOTA_DEVICE_DISCONNECT
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string DevicePath;

        public FOTA_DEVICE_DISCONNECT(string devicePath)
        {
            DevicePath = devicePath;
        }
    }
}
