/*
 * Declares the startup record and native callbacks for the headset chip library: connection modes,
 * a peak band type, Unicode log and result callbacks, and INIT_PARAM. INIT_PARAM carries the USB
 * IDs, the device types, both callbacks and an optional serial number or HID path.
 */
using System.Runtime.InteropServices;

namespace QEAE
{
    public enum AirohaDeviceControlEnum
    {
        LOCAL = 0,
        REMOTE = 1,
        LOCAL_RELAY_TO_PARTNER = 2,
        REMOTE_RELAY_TO_PARTNER = 3,
        DUAL = 4,
        TWS = 5,
        REMOTE_DUAL = 6,
        BTHID = 7,
        BTHID_TWS = 8,
    }

    public enum AirohaBandType
    {
        AIROHA_TYPE_PEAK = 2,
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    internal delegate void OnCallbackLog(int logLevel, [MarshalAs(UnmanagedType.LPWStr)] string log, int handle_id);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    internal delegate void OnCallbackApiResult(EQ_RESULT result);

    [StructLayout(LayoutKind.Sequential)]
    internal struct INIT_PARAM
    {
        public short Vid;
        public short Pid;
        public int ConnDevType;
        public int TargetDevType;
        /// <summary>
        /// An unset callback marshals as a null function pointer.
        /// </summary>
        public OnCallbackLog? LogCallback;
        public OnCallbackApiResult? ResultCallback;
        public string? SerialNum;
        public string? HIDDevicePath;
        public UInt32 IsCheckReconnect;
    };
}
