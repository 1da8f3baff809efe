using System.Runtime.InteropServices;

namespace QECommon.FOTA
{
    /// <summary>
    /// A product whose firmware was left damaged, as the service found it: the product, its path and its chip group.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FOTA_CLIENT_DAMAGE_INFO
    {
        public FOTA_PRODUCT_INFO ProductInfo;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string DevicePath;
        public ChipGroupType eChipGroupType;
    }
}
