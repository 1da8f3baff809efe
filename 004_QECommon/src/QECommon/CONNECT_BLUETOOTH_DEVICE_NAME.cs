using System.Runtime.InteropServices;
using System.Text.Json.Serialization;

namespace QECommon
{
    /// <summary>
    /// One piece of the name of the connected bluetooth device, as the HID report carries it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct CONNECT_BLUETOOTH_DEVICE_NAME
    {
        [JsonInclude] public byte NameLength;
        [JsonInclude] public byte Offset;
        [JsonInclude] [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_DATA_LENGTH)] public byte[] Data;

        public const int MAX_DATA_LENGTH = 32;

        public CONNECT_BLUETOOTH_DEVICE_NAME()
        {
            NameLength = 0;
            Offset = 0;
            Data = new byte[MAX_DATA_LENGTH];
        }
    }
}
