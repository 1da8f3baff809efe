/*
 * Declares a two-value processor selector and a struct holding a device's 16-bit USB IDs and
 * identity strings.
 */
namespace QEService
{
    public enum ProcessorType
    {
        PROCESSOR_LEGACY,
        PROCESSOR_NEW
    }
    public struct DEVICE_INFO
    {
        public ushort VendorID;
        public ushort ProductID;
        public string ProductName;
        public string DeviceID;
        public string DevicePath;
        public string SerialNumber;
    }
}
