/*
 * Holds up to MAX_CHIP_COUNT chip progress entries, with a Count kept separately.
 */
using System.Runtime.InteropServices;

namespace QECommon.FOTA
{
    public struct FOTA_CHIP_PROGRESS_LIST
    {
        public ushort Count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = CHIP_INFO.MAX_CHIP_COUNT)]
        public FOTA_CHIP_PROGRESS[] ProgressList;

        public FOTA_CHIP_PROGRESS_LIST()
        {
            // Only new() runs this, not default, which leaves the array null.
            ProgressList = new FOTA_CHIP_PROGRESS[CHIP_INFO.MAX_CHIP_COUNT];
        }
    }
}
