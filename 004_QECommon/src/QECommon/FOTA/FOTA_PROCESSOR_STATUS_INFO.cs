/*
 * Reports a product, its chip group and up to MAX_CHIP_COUNT chip IDs in a fixed-size Unicode
 * struct.
 */
using System.Runtime.InteropServices;

namespace QECommon.FOTA
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FOTA_PROCESSOR_STATUS_INFO
    {
        public FOTA_PRODUCT_INFO ProductInfo;
        public ChipGroupType eChipGroupType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = CHIP_INFO.MAX_CHIP_COUNT)]
        public QEQFP.FirmwareTypeValue[] ChipIDs;

        public FOTA_PROCESSOR_STATUS_INFO()
        {
            ProductInfo = new FOTA_PRODUCT_INFO();
            // Fills ChipIDs to full size for marshaling; default skips this constructor.
            ChipIDs = new QEQFP.FirmwareTypeValue[CHIP_INFO.MAX_CHIP_COUNT];
        }
    }
}
