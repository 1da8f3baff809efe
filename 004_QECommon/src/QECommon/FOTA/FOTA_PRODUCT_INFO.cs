/*
 * Identifies a product and its firmware package in fixed-size UTF-16 fields, with a validity check
 * and a log line.
 */
using System.Runtime.InteropServices;

namespace QECommon.FOTA
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FOTA_PRODUCT_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ProductName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string SerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string PackagePath;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 72)]
        public string PackageHash;
        public ushort VID;
        public ushort PID;

        public readonly bool Valid()
        {
            // Only the name, VID and PID are checked; the paths, serial number and hash may be
            // empty.
            return !string.IsNullOrEmpty(ProductName) && VID != 0 && PID != 0;
        }

        public readonly string PrintInfo()
        {
            // PackageHash is left out; VID 255 prints as 0x00FF.
            return $"Product={ProductName}, VID=0x{VID:X4}, PID=0x{PID:X4}, DeviceID={DeviceID}, SN={SerialNumber}, Package={PackagePath}";
        }
    }
}
