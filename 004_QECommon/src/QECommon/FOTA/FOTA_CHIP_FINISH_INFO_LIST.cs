/*
 * Holds up to MAX_CHIP_COUNT finish results, with a Count kept separately.
 */
using System.Runtime.InteropServices;

namespace QECommon.FOTA
{
    public struct FOTA_CHIP_FINISH_INFO_LIST
    {
        public ushort Count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = CHIP_INFO.MAX_CHIP_COUNT)]
        public FOTA_CHIP_FINISH_INFO[] InfoList;

        public FOTA_CHIP_FINISH_INFO_LIST()
        {
            // The full-size array is needed, as ByValArray marshaling rejects a shorter one.
            InfoList = new FOTA_CHIP_FINISH_INFO[CHIP_INFO.MAX_CHIP_COUNT];
        }
    }
}
