/*
 * Carries a device path of up to 259 characters with its VID and PID.
 */
using System.Runtime.InteropServices;

namespace QECommon.FOTA
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FOTA_DEVICE_CONNECT
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string DevicePath;
        public ushort VID;
        public ushort PID;
    }
}
