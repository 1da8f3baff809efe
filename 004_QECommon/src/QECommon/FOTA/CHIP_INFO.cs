/*
 * Describes one chip's firmware file, checksum and version; MAX_CHIP_COUNT sizes the fixed chip
 * arrays of the FOTA lists and processor infos.
 */
using System.Runtime.InteropServices;

namespace QECommon.FOTA
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CHIP_INFO
    {
        public const int MAX_CHIP_COUNT = 4;

        public QEQFP.FirmwareTypeValue eChipID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string FilePath;
        public uint CheckSum;
        public uint Version;
    }
}
