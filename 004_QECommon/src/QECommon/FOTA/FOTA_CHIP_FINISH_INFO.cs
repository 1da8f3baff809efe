/*
 * Reports one chip's update result: its chip ID, two error codes and a message of up to 255 UTF-16
 * characters.
 */
using System.Runtime.InteropServices;

namespace QECommon.FOTA
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FOTA_CHIP_FINISH_INFO
    {
        public QEQFP.FirmwareTypeValue eChipID;
        public int ErrorCode;
        public int EngineErrorCode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string Message;
    }
}
