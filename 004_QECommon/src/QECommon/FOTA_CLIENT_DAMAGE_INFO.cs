using System.Runtime.InteropServices;
using QECommon.FOTA;

namespace QECommon
{
    /// <summary>
    /// A product whose firmware the service finds damaged: the product, its chip group and its device path.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FOTA_CLIENT_DAMAGE_INFO
    {
        public FOTA_PRODUCT_INFO ProductInfo;
        public ChipGroupType eChipGroupType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string DevicePath;
    }
}
