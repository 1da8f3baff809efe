/*
 * Lays out an update request as a fixed-size Unicode struct: its first seven fields match those of
 * FOTA_PRODUCT_INFO, string sizes included, and the rest are run settings.
 */
using System.Runtime.InteropServices;

namespace QECommon.FOTA
{
    /// <summary>
    /// A client's request to update a product's firmware: the product, the firmware package and how to run.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FOTA_CLIENT_START_INFO
    {
        /// <summary>
        /// ByValTStr sizes count the terminating null, so this holds at most 63 characters.
        /// </summary>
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
        public ChipGroupType eChipGroupType;
        public UpgradeMode eUpgradeMode;
        /// <summary>
        /// Without MarshalAs, a bool field marshals as a 4-byte Win32 BOOL.
        /// </summary>
        public bool bIsCycleUpgrade;
        public uint CurrentTime;
        public uint TotalTimes;
    }
}
