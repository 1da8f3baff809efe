using System.Runtime.InteropServices;

namespace QEQFP
{
    // single_fw_file_header_t
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct FIRMWARE_FILE_HEADER
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] MagicNumber;

        public uint Version;

        public uint FirmwareCount;

        public uint FirmwareTableOffset;

        public uint Size;

        public uint Checksum;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string ProductName;
    };

    // firmware_descriptor_t
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct FRIMWARE_DESCRIPTOR
    {
        public uint Type;

        public uint Location;

        public uint Size;

        public uint Version;

        public uint Checksum;
    }

    // fw_type
    // These are values used for fwCmdGetInfo commands to indicate what the command should operate on
    public enum FirmwareTypeValue
    {
        // Firmware Flashing Mode Enumeration
        UNKNOWN = 99,

        // Valid FT_SW_CONFIG values
        USB_WIRED = 0,
        USB_WIRELESS_RX = 0,
        USB_WIRELESS_TX = 1,

        // Valid FT_SW_INTERFACE values
        MOTION_SENSOR = 1,

        // Valid FT_FW_CHIP_TYPE values
        MCU = 2,    // All Receivers and non-combo Transmitters
        BT = 3,     // BT in Combo Transmitters
        DONGLE_MCU = 4     //comb dangle
    }
}
