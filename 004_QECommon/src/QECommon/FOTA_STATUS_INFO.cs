using System.Runtime.InteropServices;
using QECommon.FOTA;

namespace QECommon
{
    /// <summary>
    /// The state of a product's firmware update as the service tells its clients.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FOTA_STATUS_INFO
    {
        public FOTA_PRODUCT_INFO ProductInfo;
        public ChipGroupType eChipGroupType;
        public FOTAState eState;
    }
}
