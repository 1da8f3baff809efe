/*
 * Gathers a product, its run settings, three path strings and up to MAX_CHIP_COUNT CHIP_INFO
 * entries in one fixed-size Unicode struct.
 */
using System.Runtime.InteropServices;

namespace QECommon.FOTA
{
    /// <summary>
    /// What the service hands the firmware updater at its start: the product, its chips and their files.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FOTA_PROCESSOR_START_INFO
    {
        public FOTA_PRODUCT_INFO ProductInfo;
        public ChipGroupType eChipGroupType;
        public UpgradeMode eUpgradeMode;
        public OTAUpgradeComponentsType eUpgradeComponentsType;
        public bool bIsCycleUpgrade;
        public uint CurrentTime;
        public uint TotalTimes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string Processor;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string DevicePath1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string DevicePath2;
        /// <summary>
        /// Kept apart from the length of ChipInfo, which stays at MAX_CHIP_COUNT.
        /// </summary>
        public ushort ChipsCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = CHIP_INFO.MAX_CHIP_COUNT)]
        public CHIP_INFO[] ChipInfo;

        public FOTA_PROCESSOR_START_INFO()
        {
            ProductInfo = new FOTA_PRODUCT_INFO();
            // Only new() runs this; default leaves the strings and ChipInfo null, and the strings
            // of ProductInfo stay null either way.
            Processor = DevicePath1 = DevicePath2 = string.Empty;
            // ByValArray marshaling needs the array at its full SizeConst length.
            ChipInfo = new CHIP_INFO[CHIP_INFO.MAX_CHIP_COUNT];
        }
    }
}
