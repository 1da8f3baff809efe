using System.Runtime.InteropServices;

namespace QECommon.FOTA
{
    /// <summary>
    /// State of the firmware job for the product that it updates.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FOTA_STATUS_INFO
    {
        public FOTA_PRODUCT_INFO ProductInfo;
        public FOTAState eState;
        public ChipGroupType eChipGroupType;
    }
}
