/*
 * Holds up to MAX_CHIP_COUNT chip IDs, with a Count kept separately.
 */
using System.Runtime.InteropServices;

namespace QECommon.FOTA
{
    public struct FOTA_CHIP_START_INFO_LIST
    {
        public ushort Count;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = CHIP_INFO.MAX_CHIP_COUNT)]
        public QEQFP.FirmwareTypeValue[] InfoList;

        public FOTA_CHIP_START_INFO_LIST()
        {
            // Marshaling needs the array at exactly MAX_CHIP_COUNT, which this allocation gives.
            InfoList = new QEQFP.FirmwareTypeValue[CHIP_INFO.MAX_CHIP_COUNT];
        }
    }
}
