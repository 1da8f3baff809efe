namespace QEService
{
    // The connection kind of a USB product, as its factories pass it to USB_PRODUCT_BASE_INFO.SetData.
    public enum USBConnectType : uint
    {
        WIRED = 1,
        WIRELESS_TX = 4,
    }
}
